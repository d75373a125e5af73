/*
 * The two audio formats a CD rip can write its tracks in.
 */
namespace LorsaLio.LocalSound.Features.CdRip;

public enum CdRipFormat { Mp3, Flac }
