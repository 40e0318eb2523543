// Stands in for the phone: namespaces that the app names only in a using line.
namespace System.Windows.Ink { internal class Placeholder { } }
namespace System.Windows.Media.Animation { internal class Placeholder { } }
namespace System.Windows.Documents { internal class Placeholder { } }
namespace System.Windows.Interop { internal class Placeholder { } }
namespace Microsoft.Phone.Info { internal class Placeholder { } }
