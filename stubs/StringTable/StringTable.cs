// Stand-in for the program's table of hidden strings. None is decoded here: each id gives back its
// own digits, so the strings stay hidden and distinct.
internal static class StringTable
{
    public static string dt( int id )
    {
        return id.ToString( System.Globalization.CultureInfo.InvariantCulture );
    }
}
