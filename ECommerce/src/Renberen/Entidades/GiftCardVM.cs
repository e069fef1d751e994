/*
 * Describes a gift card offer: its validity days and dates, active and deleted flags, a file name,
 * and up to five fixed amounts held in separate properties. Amounts is a separate list that no
 * code here fills from those five properties, so the two can disagree.
 */
using System;
using System.Collections.Generic;

namespace Renberen.Entidades
{
	public class GiftCardVM
	{
		public string GiftCardId { get; set; }

		public string BusinessId { get; set; }

		public int GiftCardValidDays { get; set; }


		public bool GiftCardActive { get; set; }


		public bool GiftCardDeleted { get; set; }


		public string GiftCardName { get; set; }

		public decimal GiftCardMountOne { get; set; }


		public decimal GiftCardMountTwo { get; set; }


		public decimal GiftCardMountThree { get; set; }

		public decimal GiftCardMountFour { get; set; }


		public decimal GiftCardMountFive { get; set; }


		/// <summary>
		/// DateTime properties that are never assigned hold DateTime.MinValue.
		/// </summary>
		public DateTime GiftCardCreatedDate { get; set; }


		public DateTime GiftCardStartDate { get; set; }


		public DateTime GiftCardEndDate { get; set; }


		public string GiftCardFilename { get; set; }


		public List<decimal> Amounts { get; set; }
	}
}
