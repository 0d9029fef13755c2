/*
 * Attribute that adds a settable name, description and integer order to the base interface element
 * attribute; each property reads and writes its own private field.
 */
namespace SmoothInterfaces.Attributes
{
    public class IntfElementNodeAttribute : IntfElementAttribute
    {
        private string name;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string description;

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        private int order;

        public int Order
        {
            get { return order; }
            set { order = value; }
        }
    }
}
