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
        string description;

        public CommandLineSwitchAttribute( string name, string description )
        {
            this.name = name;
            this.description = description;
        }

        public string Name { get { return name; } }

        public string Description { get { return description; } }
    }
}
