namespace oneport_hotplug.Properties {
    
    
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("oneport_hotplug.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static byte[] WinIo64_dll {
            get {
                return ((byte[])(ResourceManager.GetObject("WinIo64_dll")));
            }
        }
        
        internal static byte[] WinIo64_sys {
            get {
                return ((byte[])(ResourceManager.GetObject("WinIo64_sys")));
            }
        }
    }
}
