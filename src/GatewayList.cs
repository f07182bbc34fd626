/*
 * Plain record of a gateway: name, address, region, two decimal costs.
 */
using System;

class GatewayList
{
	public string Name;
	public string Address;
	public string Region;
	public Decimal InRCost;
	public Decimal OutRCost;

	public GatewayList()
	{
		Name = null;
		Address = null;
		Region = null;
	}

}
