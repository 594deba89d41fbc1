/*
 * Exposes an update item's status (EPID, download amount, size and speed, current and previous
 * state, checked flag) across processes. Each getter and setter carries its own OperationContract,
 * so WCF publishes every property as two separate operations and every read or write is a remote
 * call.
 */
using System;
using System.ServiceModel;
using ManageMyUpdateAPI.DataContract;

namespace ManageMyUpdateAPI.CrossProcessCommunication
{
	[ServiceContract]
	public interface IUpdateStatusContract
	{
		#region Properties
		String EPID
		{
			[OperationContract]
			set;
			[OperationContract]
			get;
		}

		double DownloadAmount
		{
			[OperationContract]
			set;
			[OperationContract]
			get;
		}

		double DownloadSize
		{
			[OperationContract]
			set;
			[OperationContract]
			get;
		}

		double DownloadSpeed
		{
			[OperationContract]
			set;
			[OperationContract]
			get;
		}

		SoftwareUpdateState CurrentState
		{
			[OperationContract]
			set;
			[OperationContract]
			get;
		}

		SoftwareUpdateState PreviouState
		{
			[OperationContract]
			set;
			[OperationContract]
			get;
		}

		Boolean CheckedUpdate
		{
			[OperationContract]
			set;
			[OperationContract]
			get;
		}
		#endregion
	}
}
