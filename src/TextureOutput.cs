using System;

/// <summary>
/// One texture an impostor bake preset writes out.
/// </summary>
[Serializable]
public class TextureOutput
{
	public bool Active = true;
	public string Name = string.Empty;
}
