/*
 * Declares enums for receipt text placement, serial baud rates and device protocol types, with
 * explicit numeric values on the last two.
 */
namespace Resto.Front.Api.DallaTra.BelsaViaTypes
{
	enum PrintReceiptType
	{
		None,
		TextBeforeCheque,
		TextAfterCheque,
	}

	enum BaudRate
	{
		/// <summary>
		/// Numbering starts at 1, so default(BaudRate), which is 0, matches no named member.
		/// </summary>
		ebr4800   =1,
		ebr9600   =2,
		ebr19200  =3,
		ebr38400  =4,
		ebr57600  =5,
		ebr115200 =6,
	}

	enum EProtocolType
	{
		efrDatecs    =0,
		efrKrypton   =1,
		efrMaria     =2,
		efrIkc       =3,
		efrMiniFP    =4,
		efrMiniFP2   =5,
		efrEthernet  =6,
		efrLeoCAS    =7,
		efrEmulator  =100
	}
}
