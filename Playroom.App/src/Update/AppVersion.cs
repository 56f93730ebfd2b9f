// Ține-o la fel cu AssemblyVersion din Playroom.csproj.

namespace Playroom.App.Update
{
    public static class AppVersion
    {
        /// <summary>
        /// Both constants must change together with AssemblyVersion in the project file.
        /// </summary>
        public const string Current = "1.13.5";
        public const string Display = "1.13.5";
    }
}
