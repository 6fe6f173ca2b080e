// The host program is part of the Revit stand-in: it may end a command's open transaction as Revit does.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Host")]
