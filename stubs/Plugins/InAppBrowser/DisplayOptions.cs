/*
 * Stand-in for the InAppBrowser plug-in's display options, as the app builds them: the fields that
 * WebBrowser copies into the Java browser's options. The browser itself is the Java side, which the
 * app reaches through AndroidJavaClass; nothing else of the plug-in is called.
 */
namespace InAppBrowser
{
    public class DisplayOptions
    {
        public string pageTitle;
        public string backButtonText;
        public string barBackgroundColor;
        public string textColor;
        public string browserBackgroundColor;
        public string loadingIndicatorColor;

        public bool displayURLAsPageTitle;
        public bool hidesTopBar;
        public bool pinchAndZoomEnabled;
        public bool androidBackButtonCustomBehaviour;
        public bool mixedContentCompatibilityMode;
        public bool webContentsDebuggingEnabled;
        public bool hidesDefaultSpinner;
        public bool shouldUseWideViewPort;
        public bool hidesHistoryButtons;
        public bool setLoadWithOverviewMode;

        // Sizes and spacings, as numbers in text.
        public string titleFontSize;
        public string historyButtonsFontSize;
        public string historyButtonsSpacing;
        public string titleLeftRightPadding;
        public string backButtonFontSize;
        public string backButtonLeftRightMargin;
    }
}
