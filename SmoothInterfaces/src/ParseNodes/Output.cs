using System;
using System.Linq;
using SmoothInterfaces.Attributes;

namespace SmoothInterfaces.ParseNodes
{
    /// <summary>
    /// Description for one widget's output: pairs a corrected output attribute with its owning
    /// method and return type.
    /// </summary>
    public class Output : Element<IntfOutputAttribute>
    {
        private Method m_method;
        private Type m_returnType;

        /// <summary>
        /// Gets or sets the method which this output belongs to
        /// </summary>
        public Method Method
        {
            get { return m_method; }
            set { m_method = value; }
        }

        /// <summary>
        /// Gets or sets type of the widget's method's return type
        /// </summary>
        public Type ReturnType
        {
            get { return m_returnType; }
            set { m_returnType = value; }
        }

        public Output(Method method, Type returnType, IntfOutputAttribute defined, int sequenceId)
        {
            // Data is computed before Method is assigned, but it only needs method.Data.Uid. A
            // null method throws here.
            Data = ConstructAndCorrectOutputs(returnType, defined, method.Data.Uid, sequenceId);
            Method = method;
            ReturnType = returnType;
        }

        /// <summary>
        /// Without an attribute, this synthesises an output named after the return type, for
        /// example List`1 gives short name "lis". A null return type falls back to object.
        /// </summary>
        private static IntfOutputAttribute ConstructAndCorrectOutputs(Type returnType, IntfOutputAttribute defined, string parentUid, int sequenceId)
        {
            IntfOutputAttribute output;
            if (defined == null) // no attribute defined at all
            {
                Type t = returnType ?? typeof (object);
                output = new IntfOutputAttribute("out")
                    {
                        Name = t.Name,
                        ShortName = t.Name.ToLower().Substring(0,Math.Min(t.Name.Length,3)),
                        Variable = "out"
                    };
                CorrectUid(output,parentUid,"#out");
                output.Description = t.FullName;
                output.Order = 1;
            }
            else // attribute was defined, just check for completeness
            {
                output = defined;
                if (String.IsNullOrEmpty(output.Name))
                    output.Name = "out" + (sequenceId + 1);
                if (String.IsNullOrEmpty(output.ShortName))
                    output.ShortName = "out";
                if (String.IsNullOrEmpty(output.Variable))
                    output.Variable =  GetSplitedName(output.Name.Replace(" ", ""),"_");

                // The uid suffix comes from the name, so it must be corrected after Name has been
                // defaulted.
                CorrectUid(output, parentUid, "#" + output.Name);

                // A zero or negative order is replaced with the 1-based position, for example
                // sequenceId 0 gives order 1.
                if (output.Order <= 0)
                    output.Order = sequenceId + 1;
            }

            return output;
        }
    }
}
