using System;
using System.Resources;
using System.Runtime.InteropServices;
using CytaDor.DeviceApis;

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("098C3CCC-3AD4-41E1-A48C-2E80EE3ACF0E")]

[assembly: NeutralResourcesLanguageAttribute("en")]
