using System;

namespace CLPrintMini
{
    /// <summary>
    /// Marks a property as the target of the command-line switch of the given name.
    /// </summary>
    [AttributeUsage( AttributeTargets.Property )]
    public sealed class CommandLineSwitchAttribute : Attribute
    {
        string name;

        /// <summary>
        /// The description is for the reader of the switch's declaration.
        /// </summary>
        public CommandLineSwitchAttribute( string name, string description )
        {
            this.name = name;
        }

        public string Name { get { return name; } }
    }
}
