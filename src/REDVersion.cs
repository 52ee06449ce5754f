using System.Reflection;

namespace Umbra
{
    class REDVersion
    {
        /// <summary>
        /// Const values are copied into calling code at compile time, so rebuild any dependents
        /// after changing them.
        /// </summary>
        public const string CopyrightYear = "2017-2018";
        public const string PublicVersion = "1.0.0";
        public const string AssemblyVersion = "1.0.0";
    }
}
