/*
 * Parses one select-box definition of the form "name | description | uid" into an option under its
 * parent input. The description falls back to the name, the Uid is null without a third part, and
 * Order is 1-based.
 */
using SmoothInterfaces.Attributes;

namespace SmoothInterfaces.ParseNodes
{
    /// <summary>
    /// One select-box value of an input, given as "value | description | #uid".
    /// </summary>
    public class Option : Element<IntfOption>
    {
        public Input Parent { get; set; }

        public Option(Input parent, string definition, int sequenceId)
        {
            Parent = parent;
            // For "yes | Accept", Name is "yes", Description is "Accept" and Uid is null. Parts
            // after the third are ignored.
            var parts = definition.Split('|');
            Data = new IntfOption
            {
                Name = parts[0].Trim(),
                Description = parts.Length > 1 ? parts[1].Trim() : parts[0].Trim(),
                Uid = parts.Length > 2 ? parts[2].Trim() : null,
                Order = sequenceId + 1
            };
            // The parent input's Uid and "#" plus the option name are handed to CorrectUid along
            // with the option data.
            CorrectUid(Data, parent.Data.Uid, "#" + Data.Name);
        }
    }
}
