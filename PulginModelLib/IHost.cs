/*
 * Host side of a plugin: exposes prices and parameters, sends orders that return ITicket handles,
 * lists tickets by ETicketSts status and closes a given ticket.
 */
using System.Collections.Generic;

namespace PulginModelLib
{
    public interface IHost
    {
        IPrice Price { get; }

        IParameterCollection PrameterCollection { get; }

        List<ITicket> GetTickets(ETicketSts status);

        ITicket SendOrder(string symbole, OrderCmdEnum cmd, int vol, double price, double stopRelativePrice, double takeRelativePrice);

        void CloseOrder(ITicket ticket);
    }
}
