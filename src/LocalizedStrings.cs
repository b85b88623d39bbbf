/*
 * Wraps one static AppResources instance in a property, so every LocalizedStrings object returns
 * the same resources.
 */
namespace LoveWallpapers {
    public class LocalizedStrings {
        public LocalizedStrings() {
        }
        
        private static AppResources localizedResources = new AppResources();
        
        public AppResources LocalizedResources { get { return localizedResources; } }
    }
}
