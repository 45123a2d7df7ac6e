/*
 * Order commands passed to IHost.SendOrder and read back from ITicket.OrderCommand.
 */
namespace PulginModelLib
{
    public enum OrderCmdEnum
    {
        Buy,
        Sel,
        BuyLimit,
        SellLimit,
        BuyStop,
        SellStop
    }
}
