using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using MelleVio;

//
// このアセンブリに関する全般的な情報は以下の属性セットをとおして制御されます。
// アセンブリに関連付けられている情報を変更するにはこれらの属性値を変更してください。
//

[assembly: AssemblyTitle(VersionStrings.PRODUCT_PRODUCT_TITLE)]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany(VersionStrings.PRODUCT_LONG_COMPANY_NAME)]
[assembly: AssemblyProduct(VersionStrings.PRODUCT_PRODUCT_NAME)]
[assembly: AssemblyCopyright(VersionStrings.PRODUCT_LegalCopyrightLong)]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

//
// アセンブリのバージョン情報は以下の 4 つの値で構成されています:
//
//      メジャー バージョン
//      マイナー バージョン 
//      ビルド番号
//      Revision
//

[assembly: AssemblyVersion(VersionStrings.PRODUCT_MAJOR_RELEASE + "." +
                           VersionStrings.PRODUCT_MINOR_RELEASE + "." +
                           VersionStrings.PRODUCT_MAINTENANCE_RELEASE + "." +
                           VersionStrings.PRODUCT_BUILD)]

[assembly: AssemblyFileVersion(VersionStrings.PRODUCT_MAJOR_RELEASE + "." +
                               VersionStrings.PRODUCT_MINOR_RELEASE + "." +
                               VersionStrings.PRODUCT_MAINTENANCE_RELEASE + "." +
                               VersionStrings.PRODUCT_BUILD)]

[assembly: NeutralResourcesLanguageAttribute("ja-JP")]
[assembly: InternalsVisibleTo("MelleVio.Tests")]
