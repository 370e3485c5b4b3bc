// Stand-in for Microsoft.WindowsCE.Forms.InputMethod (.NET Compact Framework): one of the
// soft input panel's input methods, known by its name.
namespace Microsoft.WindowsCE.Forms
{
    public sealed class InputMethod
    {
        private readonly string name;

        internal InputMethod(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return this.name; }
        }
    }
}
