/*
 * Ticket states read from ITicket.Status and used to filter IHost.GetTickets; Nothing is 0.
 */
namespace PulginModelLib
{
    public enum ETicketSts
    {
        Nothing,
        OrderRequest,
        Position,
        CloseRequest,
        Closed
    }
}
