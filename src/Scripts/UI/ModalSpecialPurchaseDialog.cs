/*
 * Declares a modal dialog type that adds no members of its own.
 */
using UnityEngine;

public sealed class ModalSpecialPurchaseDialog : ModalDialogBase
{
}
