// MenuClassification
using UnityEngine;

/// <summary>
/// None is 0 and the default; ModalExclusivePermanent, the last member, is 4.
/// </summary>
public enum MenuClassification
{
	None,
	BackgroundOverlay,
	ModalOverlay,
	ModalExclusiveDismissable,
	ModalExclusivePermanent
}
