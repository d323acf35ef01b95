/*
 * Enumerations for dial type, CTI server type and date-based folder type; RegistryManager stores
 * the first two by name, reading unknown text as NONE.
 */
namespace DrariVik.EldaVel
{
    public enum DialType
    {
        NONE,
        SKT,
        Hexus,
        KT,
        CTI,
        TeniaSP
    }

    public enum CTIServerType
    {
        NONE,
        DrariVik_UDP,
        DrariVik_TCP,
        PlainMAN_TCP,
        PlainCID_LAN,
        SK070CID,
        TeniaSP_TCP
    }

    public enum DateTimeFolderTypeEnum { EveryDay, EveryMonth, EveryYear };
}
