namespace MelleVio
{
    public static class VersionStrings
    {
        private const int cMajorVerNumber = 1;
        private const string cMajorVerString = "1";
        private const int cReleaseNumber = 0;
        private const string cReleaseString = "0000";

        public const string PRODUCT_LegalCopyright = "(c)2014 Northwind Labs,Inc. / Fabrikam Corp. All rights reserved.";
        /// <summary>
        /// Fed to AssemblyCopyright, while the title below is fed to AssemblyTitle.
        /// </summary>
        public const string PRODUCT_LegalCopyrightLong = "Copyright (c) 2014 Northwind Labs,Inc. / Fabrikam Corp. All rights reserved.";
        public const string PRODUCT_PRODUCT_TITLE = "CaltaLia Wi-Fi Photo Transfer";

        public const string PRODUCT_SHORT_PRODUCT_NAME = "MelleVio";
        public const string PRODUCT_PRODUCT_NAME = "MelleVio";
        public const string PRODUCT_SHORT_COMPANY_NAME = "NorthwindLabs";
        /// <summary>
        /// These four strings are joined with dots into AssemblyVersion and AssemblyFileVersion,
        /// giving "1.1.0.0000". They must stay const because attribute arguments need constants,
        /// and each part must parse as a number.
        /// </summary>
        public const string PRODUCT_MAJOR_RELEASE = "1";
        public const string PRODUCT_MINOR_RELEASE = "1";
        public const string PRODUCT_MAINTENANCE_RELEASE = "0";
        public const string PRODUCT_BUILD = "0000";

        public const string PRODUCT_LONG_COMPANY_NAME = "Northwind Labs,Inc.";
    }
}
