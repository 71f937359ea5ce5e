using System.Runtime.InteropServices;

// EnableSingleton names its mutex after this Guid.
[assembly: Guid("9b1f0c7e-2d4a-4e8b-a6c3-5f7d1e2b8a94")]
