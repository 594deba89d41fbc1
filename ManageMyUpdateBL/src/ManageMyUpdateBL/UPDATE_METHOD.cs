/*
 * Numbers the three update methods starting from 1, so the members take the values 1, 2 and 3.
 */
using MiteVelToolkit.Logger;
using MiteVelToolkit.App.AppCore;
using ManageMyUpdateBL.UpdateMechanism;
using ManageMyUpdateAPI.DataContract;
using ManageMyUpdateAPI.CrossProcessCommunication;

namespace ManageMyUpdateBL
{
    public enum UPDATE_METHOD
    {
        UPDATETYPE_VC_VAU = 1,
        UPDATETYPE_VC_VUMA,
        UPDATETYPE_VC_VUMM
    }

}
