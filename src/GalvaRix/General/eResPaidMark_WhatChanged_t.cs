/*
 * Nine change kinds numbered 0 to 8, with General as the zero default.
 */
namespace GalvaRix
{
	public enum eResPaidMark_WhatChanged_t{
		General=0,
		InvoiceCreated=1,
		ResChanged=2,
		ResExtrasAdded=3,
		RoomExtrasAdded=4,
		DebitRes=5,
		DebitRoom=6,
		Before_Create_Invoice_Credit=7,
		Before_Res_Changed=8
	}
}
