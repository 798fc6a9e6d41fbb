/*
 * Opens a URL in an in-app browser on Android by building DisplayOptions, copying them into a Java
 * options object, and passing that with the current Unity activity to a static Java method.
 * AndroidJavaClass only reaches Java on an Android player. The title comes from the caller instead
 * of the URL, mixed content is allowed, and the back button gets a fixed label.
 */
using UnityEngine;
using InAppBrowser;

public class WebBrowser
{

	public static void Open(string url, string title)
	{
		DisplayOptions displayOptions = new DisplayOptions ();
		displayOptions.displayURLAsPageTitle = false;
		displayOptions.mixedContentCompatibilityMode = true;
		displayOptions.pageTitle = title;
		displayOptions.backButtonText = "关闭";
		
		// The Java helper's static OpenInAppBrowser method receives the activity, the URL and the
		// converted options.
		AndroidJavaClass browserDialog = new AndroidJavaClass("cn.talnonex.inappbrowserhack.ExtendedInAppBrowserDialogFragment");
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		// The current Unity activity hosts the browser dialog.
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
		browserDialog.CallStatic ("OpenInAppBrowser", jo, url, CreateJavaDisplayOptions (displayOptions));
	}

	static AndroidJavaObject CreateJavaDisplayOptions (InAppBrowser.DisplayOptions displayOptions)
	{
		AndroidJavaObject obj = new AndroidJavaObject ("inappbrowser.kokosoft.com.DisplayOptions");
		
		// Null string options are not set, so the Java object keeps its own defaults for them; for
		// example, the bar and text colours stay unset here.
		if (displayOptions.pageTitle != null) obj.Set<string>("pageTitle", displayOptions.pageTitle);
		if (displayOptions.backButtonText != null) obj.Set<string>("backButtonText", displayOptions.backButtonText);
		if (displayOptions.barBackgroundColor != null) obj.Set<string>("barBackgroundColor", displayOptions.barBackgroundColor);
		if (displayOptions.textColor != null) obj.Set<string>("textColor", displayOptions.textColor);
		if (displayOptions.browserBackgroundColor != null) obj.Set<string>("browserBackgroundColor", displayOptions.browserBackgroundColor);
		if (displayOptions.loadingIndicatorColor != null) obj.Set<string>("loadingIndicatorColor", displayOptions.loadingIndicatorColor);
		
		// Booleans are always copied, so the C# defaults overwrite the Java ones.
		obj.Set<bool>("displayURLAsPageTitle", displayOptions.displayURLAsPageTitle);
		obj.Set<bool>("hidesTopBar", displayOptions.hidesTopBar);
		obj.Set<bool>("pinchAndZoomEnabled", displayOptions.pinchAndZoomEnabled);
		obj.Set<bool>("androidBackButtonCustomBehaviour", displayOptions.androidBackButtonCustomBehaviour);
		obj.Set<bool>("mixedContentCompatibilityMode", displayOptions.mixedContentCompatibilityMode);
		obj.Set<bool>("webContentsDebuggingEnabled", displayOptions.webContentsDebuggingEnabled);
		obj.Set<bool>("hidesDefaultSpinner", displayOptions.hidesDefaultSpinner);
		obj.Set<bool>("shouldUseWideViewPort", displayOptions.shouldUseWideViewPort);
		obj.Set<bool>("hidesHistoryButtons", displayOptions.hidesHistoryButtons);
		obj.Set<bool>("setLoadWithOverviewMode", displayOptions.setLoadWithOverviewMode);
		
		// Size and spacing options are strings parsed with int.Parse; a non-numeric value such as
		// "12px" throws before the browser opens.
		if (displayOptions.titleFontSize != null) obj.Set<int>("titleFontSize", int.Parse(displayOptions.titleFontSize));
		if (displayOptions.historyButtonsFontSize != null) obj.Set<int>("historyButtonsFontSize", int.Parse(displayOptions.historyButtonsFontSize));
		if (displayOptions.historyButtonsSpacing != null) obj.Set<int>("historyButtonsSpacing", int.Parse(displayOptions.historyButtonsSpacing));
		if (displayOptions.titleLeftRightPadding != null) obj.Set<int>("titleLeftRightPadding", int.Parse(displayOptions.titleLeftRightPadding));
		if (displayOptions.backButtonFontSize != null) obj.Set<int>("backButtonFontSize", int.Parse(displayOptions.backButtonFontSize));
		if (displayOptions.backButtonLeftRightMargin != null) obj.Set<int>("backButtonLeftRightMargin", int.Parse(displayOptions.backButtonLeftRightMargin));
		
		return obj;
	}
}
