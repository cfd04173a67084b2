using System.Runtime.CompilerServices;

// The service host starts the server through its internal classes (ContentManager, CPLog, DbUpgrade); the tests drive them too.
[assembly: InternalsVisibleTo("RentaZo.CP.WinServiceHost")]
[assembly: InternalsVisibleTo("RentaZo.CP.Tests")]
