using Microsoft.AspNetCore.Razor.Hosting;

// MVC finds a compiled view only through its assembly-level RazorCompiledItem.
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views__ViewImports), "mvc.1.0.view", "/Views/_ViewImports.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Library_FolderCard), "mvc.1.0.view", "/Views/Library/FolderCard.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Library_Reorganize), "mvc.1.0.view", "/Views/Library/Reorganize.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Player_Index), "mvc.1.0.view", "/Views/Player/Index.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Player_MainNavSound), "mvc.1.0.view", "/Views/Player/MainNavSound.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Settings_Index), "mvc.1.0.view", "/Views/Settings/Index.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Sources_ComputerContextNav), "mvc.1.0.view", "/Views/Sources/ComputerContextNav.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Sources_ComputerFolders), "mvc.1.0.view", "/Views/Sources/ComputerFolders.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Sources_Index), "mvc.1.0.view", "/Views/Sources/Index.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_UsbImport_Summary), "mvc.1.0.view", "/Views/UsbImport/Summary.cshtml")]
