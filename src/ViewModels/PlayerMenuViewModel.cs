/*
 * Builds the player's menu as a list of items, with each label looked up in the language service.
 * Create reads the player state, user settings and current queue track once, then adds play or
 * pause, previous and next, toggles for repeat, random and mute, and an output submenu built by
 * CreateOutputItems. A playing radio station adds links to its homepage and to a YouTube search
 * for the current title, while a local track adds an edit link instead. Each toggle link carries
 * the inverse of the current value, so following it flips the setting.
 */
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Player;
using LorsaLio.LocalSound.Features.UserSettings;
using System;
using System.Collections.Generic;

namespace LorsaLio.LocalSound.ViewModels;

public class PlayerMenuViewModel
{
	public List<PlayerMenuItem> Items { get; set; } = [];

	public static PlayerMenuViewModel Create(IPlayerService playerService, IUserSettingsService userSettingsService,
		ILibraryService libraryService, IMultiLanguageService language)
	{
		// On systems other than Windows, the output device is checked before the menu reads any
		// player state.
		if (!OperatingSystem.IsWindows())
			playerService.CheckOutputDevice();

		UserSettings settings = userSettingsService.UserSettings;
		bool isRadio = playerService.IsRadio;
		Track? track = libraryService.CurrentPlayQueueTrack;
		PlayerMenuViewModel menu = new();

		if (playerService.IsPlaying)
			menu.Items.Add(new PlayerMenuItem { Text = language.GetValue("player/pause"), Icon = "fa-pause", Href = "/player/pause" });
		else
			menu.Items.Add(new PlayerMenuItem { Text = language.GetValue("player/start"), Icon = "fa-play", Href = "/player/startorcontinue", Disabled = track == null && isRadio == false });
		// Previous and next have no meaning for a radio stream, and without a queue track there is
		// nothing to step from.
		menu.Items.Add(new PlayerMenuItem { Text = language.GetValue("player/menu/previous"), Icon = "fa-step-backward", Href = "/player/previous", Disabled = isRadio || track == null });
		menu.Items.Add(new PlayerMenuItem { Text = language.GetValue("player/next"), Icon = "fa-step-forward", Href = "/player/next", Disabled = isRadio || track == null });

		menu.Items.Add(PlayerMenuItem.NewSeparator());
		// With loop on, the link is /player/loop?value=false, so choosing it turns loop off.
		menu.Items.Add(new PlayerMenuItem { Text = language.GetValue("player/menu/repeat"), Href = "/player/loop?value=" + Flag(!settings.PlayerLoop), Selected = settings.PlayerLoop, Disabled = isRadio });
		menu.Items.Add(new PlayerMenuItem { Text = language.GetValue("player/menu/random"), Href = "/player/random?value=" + Flag(!settings.PlayerRandom), Selected = settings.PlayerRandom, Disabled = isRadio });
		menu.Items.Add(new PlayerMenuItem { Text = language.GetValue("player/mute"), Href = "/player/mute?value=" + Flag(!playerService.Mute), Selected = playerService.Mute });
		menu.Items.Add(PlayerMenuItem.NewSeparator());
		menu.Items.Add(new PlayerMenuItem { Text = language.GetValue("player/menu/output"), Icon = "fa-headphones", Children = CreateOutputItems(playerService, settings, language) });

		if (isRadio)
		{
			string homepage = playerService.RadioHomepage;
			string nowPlaying = playerService.RadioNowPlaying;
			// The separator is added only when at least one radio link follows, so the menu never
			// ends in a bare separator.
			if (string.IsNullOrEmpty(homepage) == false || string.IsNullOrEmpty(nowPlaying) == false)
				menu.Items.Add(PlayerMenuItem.NewSeparator());
			if (string.IsNullOrEmpty(homepage) == false)
				menu.Items.Add(new PlayerMenuItem { Text = language.GetValue("player/radioHomepage"), Icon = "fa-home", Href = homepage, OpenRadioWebsite = true });
			if (string.IsNullOrEmpty(nowPlaying) == false)
				menu.Items.Add(new PlayerMenuItem { Text = language.GetValue("player/searchYouTube"), Icon = "fa-search", Href = "https://www.youtube.com/results?search_query=" + Uri.EscapeDataString(nowPlaying), OpenRadioWebsite = true });
		}
		else if (track != null)
		{
			menu.Items.Add(PlayerMenuItem.NewSeparator());
			// The edit link opens in a popup for just this one track's ID.
			menu.Items.Add(new PlayerMenuItem { Text = language.GetValue("content/contextNav/Edit"), Icon = "fa-pen", Href = "/edittracks?ids=" + track.ID.ToString(), OpenInPopup = true });
		}

		return menu;
	}

	/// <summary>
	/// The outputs will always have an empty id entry for the systems default on top, and then one for every 
	/// output device which is currently connected. If the current setting is for a output which currently is 
	/// not connected, it will be added to the list. 
	/// </summary>
	private static List<PlayerMenuItem> CreateOutputItems(IPlayerService playerService, UserSettings settings, IMultiLanguageService language)
	{
		string savedId = settings.PlayerOutputDeviceId;
		List<PlayerMenuItem> items =
		[
			new PlayerMenuItem
			{
				Text = language.GetValue("player/menu/systemDefault"),
				Href = "/player/outputdevice",
				Selected = string.IsNullOrEmpty(savedId)
			}
		];

		List<AudioOutputDevice> devices = playerService.GetOutputDevices();
		foreach (AudioOutputDevice device in devices)
			items.Add(new PlayerMenuItem
			{
				Text = device.Name,
				Href = "/player/outputdevice?id=" + Uri.EscapeDataString(device.Id),
				Selected = device.Id == savedId
			});

		if (string.IsNullOrEmpty(savedId) == false && devices.Exists(device => device.Id == savedId) == false)
		{
			// Falls back to the raw saved id when no device name was stored, so the entry never
			// has an empty label.
			string name = string.IsNullOrEmpty(settings.PlayerOutputDeviceName) ? savedId : settings.PlayerOutputDeviceName;
			items.Add(new PlayerMenuItem
			{
				Text = string.Format(language.GetValue("player/menu/notConnected"), name),
				Selected = true,
				Disabled = true
			});
		}
		return items;
	}

	/// <summary>
	/// Writes lowercase literals, whereas bool.ToString gives "True" or "False".
	/// </summary>
	private static string Flag(bool value) => value ? "true" : "false";
}

public class PlayerMenuItem
{
	public string Text { get; set; } = "";
	public string Icon { get; set; } = "";
	public string Href { get; set; } = "";
	public bool OpenInPopup { get; set; } = false;
	public bool OpenRadioWebsite { get; set; } = false;
	public bool Selected { get; set; } = false;
	public bool Disabled { get; set; } = false;
	public bool Separator { get; set; } = false;
	/// <summary>
	/// Only the output entry fills this; it stays null for every other item.
	/// </summary>
	public List<PlayerMenuItem>? Children { get; set; } = null;

	/// <summary>
	/// A separator item has no text or link, only the Separator flag.
	/// </summary>
	public static PlayerMenuItem NewSeparator() => new() { Separator = true };
}
