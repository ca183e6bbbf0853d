using System.Runtime.CompilerServices;
[assembly: InternalsVisibleTo("Tests")]
[assembly: InternalsVisibleTo("Parameters_Tests")]
[assembly: InternalsVisibleTo("DynamicProxyGenAssembly2")]
