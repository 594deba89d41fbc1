/*
 * Holds the connection and scan readings of one Wi-Fi sample, with each field starting at a
 * placeholder until a real value is assigned. CopyFrom lets one instance take over all values of
 * another.
 */
using System;

namespace Analyzer
{
public class WifiSampleState {
	public WifiState State = new WifiState("unknown");
	public String Error = "NoError";
	public String ConnBssid = "UnknownBSSID";
	/// <summary>
	/// Int32.MinValue marks numeric readings such as link speed, levels and scan channel as not yet
	/// set.
	/// </summary>
	public int ConnLinkSpeed = Int32.MinValue;
	public int ConnLevel = Int32.MinValue;
	public String InterfaceGuid = "UnknownInterface";
	public String InterfaceCard = "UnknownCard";
	/// <summary>
	/// Security, cipher and authentication codes use -1 as their not-set value.
	/// </summary>
	public int Security = -1;
	public int Cypher = -1;
	public int Authentication = -1;
	public String Profile = "UnknownProfile";
	public String ScanBssid = "UnknownBSSID";
	public int ScanLevel = Int32.MinValue;
	public int ScanChannel = Int32.MinValue;

	// Copy
	public WifiSampleState CopyFrom(WifiSampleState s) {
		// CopyFrom assigns every field from s and then returns this, so the call can be chained or
		// used as an expression.
		this.State = s.State;
		this.Error = s.Error;
		this.ConnBssid = s.ConnBssid;
		this.ConnLinkSpeed = s.ConnLinkSpeed;
		this.ConnLevel = s.ConnLevel;
		this.InterfaceGuid = s.InterfaceGuid;
		this.InterfaceCard = s.InterfaceCard;
		this.Security = s.Security;
		this.Cypher = s.Cypher;
		this.Authentication = s.Authentication;
		this.Profile = s.Profile;
		this.ScanBssid = s.ScanBssid;
		this.ScanLevel = s.ScanLevel;
		this.ScanChannel = s.ScanChannel;
		return this;
	}

}
}
