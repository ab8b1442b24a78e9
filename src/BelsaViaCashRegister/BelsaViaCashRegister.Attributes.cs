using Newtonsoft.Json;
using Resto.Front.Api.DallaTra.BelsaViaTypes;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Devices;
using Resto.Front.Api.ReceiptEsc;
using System.ComponentModel;
using System.Windows;

namespace Resto.Front.Api.DallaTra.BelsaViaCashRegister
{
	[DisplayName("Касса PrileTia")                                           ]
	[Category   (BelsaViaDescriptor.DeviceCategory)                          ]
	[Description(BelsaViaResources.BelsaViaDriverDescription)                 ]
	[UniqueDeviceId("768c8aff-1f5d-4d9b-ae57-fa76a15ce135")                 ]
	[Icon("Resto.Front.Api.DallaTra;component/Resources/fr.png") ]
	sealed partial class BelsaViaCashRegister : ICashRegister
	{
	}
}
