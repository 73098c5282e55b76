using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace CLPrintMini
{
    /// <summary>
    /// Fills the switch-tagged properties of a target from a command line.
    /// </summary>
    public sealed class Parser
    {
        string commandLine;
        object target;

        public Parser( string commandLine, object target )
        {
            this.commandLine = commandLine;
            this.target = target;
        }

        /// <summary>
        /// "/name:value" gives the value to the property whose switch is name, in any case, and a
        /// bool switch alone sets it to true. The first token is the program itself, and a switch
        /// that no property has is left alone.
        /// </summary>
        public void Parse()
        {
            List<string> tokens = Tokenize( commandLine );

            for ( int i = 1; i < tokens.Count; i++ )
            {
                if ( !tokens[i].StartsWith( "/" ) ) continue;

                int colon = tokens[i].IndexOf( ':' );
                string name = colon < 0 ? tokens[i].Substring( 1 ) : tokens[i].Substring( 1, colon - 1 );
                string value = colon < 0 ? null : tokens[i].Substring( colon + 1 );

                foreach ( PropertyInfo property in target.GetType().GetProperties() )
                {
                    CommandLineSwitchAttribute attribute = (CommandLineSwitchAttribute)Attribute.GetCustomAttribute( property, typeof( CommandLineSwitchAttribute ) );

                    if ( attribute != null && String.Equals( attribute.Name, name, StringComparison.OrdinalIgnoreCase ) )
                    {
                        object converted = ( value == null && property.PropertyType == typeof( bool ) ) ? true : Convert.ChangeType( value, property.PropertyType );
                        property.SetValue( target, converted, null );
                    }
                }
            }
        }

        /// <summary>
        /// Splits the line at white space outside quotes. The quotes only group, so both
        /// /printer:"My Printer" and "/printer:My Printer" give /printer:My Printer.
        /// </summary>
        private static List<string> Tokenize( string line )
        {
            List<string> tokens = new List<string>();
            StringBuilder token = new StringBuilder();
            bool quoted = false;
            bool started = false;

            foreach ( char c in line )
            {
                if ( c == '"' )
                {
                    quoted = !quoted;
                    started = true;
                }
                else if ( Char.IsWhiteSpace( c ) && !quoted )
                {
                    if ( started ) tokens.Add( token.ToString() );
                    token.Length = 0;
                    started = false;
                }
                else
                {
                    token.Append( c );
                    started = true;
                }
            }

            if ( started ) tokens.Add( token.ToString() );

            return tokens;
        }
    }
}
