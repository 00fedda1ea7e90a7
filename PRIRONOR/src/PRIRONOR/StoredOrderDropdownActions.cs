namespace PRIRONOR
{
	/// <summary>
	/// What the user chose in the Hot Buttons menu: a new one from the ticket, or for one of them
	/// put it in the ticket to be sent (Drop), send it (Send), put it in the ticket as it is
	/// (Default), save the ticket as it (Save), edit or delete it.
	/// </summary>
	public enum StoredOrderDropdownActions
	{
		New,
		Drop,
		Default,
		Send,
		Save,
		Delete,
		Edit
	}
}
