// OverrideMask
using System;

/// <summary>
/// Each member is a distinct bit, so values combine with | and are tested with &amp; or HasFlag;
/// all six set gives 63, and 0 has no name.
/// </summary>
[Flags]
public enum OverrideMask
{
	OutputToggle = 1,
	NameSuffix = 2,
	RelativeScale = 4,
	ColorSpace = 8,
	QualityCompression = 16,
	FileFormat = 32
}
