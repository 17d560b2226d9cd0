using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("BarCodeScanner.Tests")]
