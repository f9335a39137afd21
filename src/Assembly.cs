using System;
using System.Resources;
using System.Runtime.CompilerServices;

/// <summary>
/// Provides a common location for specifying version, copyright,
/// trademark, etc. information.
/// </summary>
[assembly: System.Reflection.AssemblyCompanyAttribute( "VELSAVO (braveno) Ltd")]
[assembly: System.Reflection.AssemblyCopyrightAttribute( "Copyright (c) VELSAVO (braveno) Ltd 2015")]
[assembly: System.Reflection.AssemblyTrademarkAttribute( "VELSAVO Plus Pack")]
[assembly: System.Resources.NeutralResourcesLanguageAttribute("en-GB")]

[assembly: CLSCompliant(true)]
