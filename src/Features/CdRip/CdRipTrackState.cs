/*
 * The states a single track moves through during a CD rip, including its outcomes.
 */
namespace LorsaLio.LocalSound.Features.CdRip;

public enum CdRipTrackState { Waiting, Ripping, Done, Exists, Stopped, Failed }
