/// <summary>
/// Computes a 32-bit FNV-1a hash of a string's UTF-16 chars; null yields zero.
/// </summary>
internal sealed class FnvHasher
{
	internal static uint ComputeHash(string text)
	{
		uint hash = 0u;
		if (text != null)
		{
			hash = 2166136261u;
			for (int i = 0; i < text.Length; i++)
			{
				hash = (text[i] ^ hash) * 16777619u;
			}
		}
		return hash;
	}
}
