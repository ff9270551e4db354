// StructureLayerResult
using UnityEngine;

/// <summary>
/// DefaultValid is 0, so an unset StructureLayerResult is DefaultValid; Update is 5.
/// </summary>
public enum StructureLayerResult
{
	DefaultValid,
	Block,
	Ignore,
	Replace,
	Append,
	Update
}
