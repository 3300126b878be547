// Stand-in placeholders for namespaces the app only imports (Mono.Android, Play services, ZXing.Net.Mobile).
namespace Android.Database.Sqlite { class Placeholder { } }
namespace Android.Gms.Extensions { class Placeholder { } }
namespace Android.Hardware.Usb { class Placeholder { } }
namespace Android.Media { class Placeholder { } }
namespace Android.Preferences { class Placeholder { } }
namespace Android.Speech { class Placeholder { } }
namespace Android.Support.V4.Graphics { class Placeholder { } }
namespace Android.Telephony { class Placeholder { } }
namespace Android.Text.Util { class Placeholder { } }
namespace Android.Views.InputMethods { class Placeholder { } }
namespace Java.Interop { class Placeholder { } }
namespace Java.Security { class Placeholder { } }
namespace ZXing.Net.Mobile.Core { class Placeholder { } }
namespace ZXing.Net.Mobile.Android { class Placeholder { } }
