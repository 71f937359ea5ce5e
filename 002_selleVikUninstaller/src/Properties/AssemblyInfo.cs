using System.Runtime.InteropServices;

// EnableSingleton names its mutex after this Guid.
[assembly: Guid("42375e01-f4d4-4aee-a246-bb321b367f83")]
