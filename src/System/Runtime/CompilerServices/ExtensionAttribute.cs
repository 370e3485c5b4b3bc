/*
 * Defines the attribute type the C# compiler requires to compile extension methods.
 */
namespace System.Runtime.CompilerServices {
    [AttributeUsageAttribute(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class ExtensionAttribute : Attribute {
        public ExtensionAttribute() {
        }
    }
}
