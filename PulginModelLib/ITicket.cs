/*
 * Read-only view of one order: command, symbol, dates, volume, prices and ETicketSts status;
 * IHost.SendOrder returns it and IHost.CloseOrder takes it.
 */
using System;

namespace PulginModelLib
{
    public interface ITicket
    {
        OrderCmdEnum OrderCommand { get; }

        string Symbole { get; }

        DateTime OrderDate { get; }

        DateTime CloseDate { get; }

        int Volum { get; }

        double OrderPrice { get; }

        double AgreementPrice { get; }

        double TakeRelativePrice { get; }

        double StopRelativePrice { get; }

        double ClosePrice { get; }

        ETicketSts Status { get; }

        double RetPrice { get; }
    }
}
