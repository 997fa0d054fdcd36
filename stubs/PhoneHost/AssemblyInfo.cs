// The tests start the app in-process the way this host does (its main loop and Essentials stand-ins).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Security.Tests")]
