/*
 * Turns a result row from a can-start check into a flag and a user message: Result 0 means
 * Success, and codes 1 to 5 each pick a fixed message, with codes 1 and 2 filling in the row's
 * Component, or DocNo and StartDate attributes.
 */
using System.Xml.Linq;

namespace Lantano.Maintenance.Core.Entities
{
	public class CanStartMaintenanceResult
	{
		public bool Success { get; private set; }
		public string Message { get; private set; }
		public CanStartMaintenanceResult(XElement row)
        {
			int result = row.AttributeAsInt("Result");
			this.Success = result == 0;
			if (!this.Success)
			{
				// Any other nonzero code leaves Message null.
				switch (result)
				{
					case 1:
						this.Message = $"Nelze najednou zahájit příkazy s činností pro rozdílnou komponentu ({row.AttributeAsString("Component")}).";
						break;
					case 2:
						this.Message = $"Činnost požadovanou příkazem {row.AttributeAsString("DocNo")} je možné zahájit nejdříve {row.AttributeAsDateTimeString("StartDate")}.";
						break;
					case 3:
						this.Message = "Před zahájením nové činnosti ukončete rozpracované.";
						break;
					case 4:
						this.Message = "Tu samou činnost nelze ve stejný čas zahájit vícekrát.";
						break;
					case 5:
						this.Message = "Příkaz byl mezitím zahájen někým jiným.";
						break;
				}
			}
		}
	}
}
