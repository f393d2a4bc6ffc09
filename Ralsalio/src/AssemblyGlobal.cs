namespace Ralsalio
{
    /// <summary>
    /// Assembly-wide constant strings.
    /// </summary>
    public static class AssemblyGlobal
    {
        public const string Company = "Alvotia";
        public const string ProductLine = "Tendrils";
        public const string Year = "2021";
        public const string Copyright = "Alvotia - 2021";
        public const string Configuration = "Release";
    }
}
