namespace TordaDor.Tests
{
    /// <summary>
    /// Outside ASP.NET the App_Data log is this file in the working directory.
    /// </summary>
    public static class Log
    {
        public const string Path = @"\App_Data\LeadsMelmevikComLog.txt";
    }
}
