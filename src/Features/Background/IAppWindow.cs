namespace LorsaLio.LocalSound.Features.Background;

// The Photino window, translated away. Core code never sees a Photino type.
public interface IAppWindow
{
	bool IsContentReady { get; }        // NavigationCompleted has fired; repeats are ignored
	bool CanPin { get; }                // window chrome (start-on-top / visible-on-all-workspaces) available
	string GetSplashHtml();             // the small, self-contained wait page WindowMode serves while starting
	/// <summary>
	/// The counterpart of NoteSplashPolled: records that the splash page went out, not yet that it
	/// polled back.
	/// </summary>
	void NoteSplashServed();
	void NoteSplashPolled();            // once the splash has polled, NavigationCompleted can wait for a poll again
	void BringToFront(string startupId);    // focus the window and its web content, at startup and on a repeat start
	void SetMiniPlayer(bool miniPlayer);    // switch between the mini player and the full window
	void SetMiniPlayerPinned(bool pinned);  // keep the mini player above other windows
}
