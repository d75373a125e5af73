// Stand-in for the outside web services LocalSound calls, as one small web app on 127.0.0.1:
// the news feed (LocalSoundOptions.NewsUrl), Radio Browser (RadioBrowserUrl), MusicBrainz
// (MusicBrainzUrl) and the Cover Art Archive (CoverArtArchiveUrl). Start it with --urls http://127.0.0.1:PORT.
LocalSound.Stubs.StubServer.Build(args).Run();
