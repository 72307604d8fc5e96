using System.Reflection;

// App.ConfigureLogging names the log folder %APPDATA%\Brimeto\<product>\Logs after this.
[assembly: AssemblyProduct( "GNSS Direct" )]
