/*
 * Declares GS1 exchange over DressModel collections and over a GLN and password pair. The
 * operations report progress through a status callback taking a string and a bool. They finish
 * through separate success and error callbacks. The interface extends INeedStartup.
 */
using System;
using System.Collections.Generic;
using Alnotor.RFID.KIZ.DB;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    public interface IGS1ExchangeService : INeedStartup
    {
        /// <summary>
        /// ProduceGtinAsync and LoadAllAsync return a GS1ExchangeTask handle to the caller.
        /// withParse defaults to true when omitted.
        /// </summary>
        GS1ExchangeTask ProduceGtinAsync(IEnumerable<DressModel> models, Action<string, bool> changeStatus, Action okResultAction, Action<string> errorResultAction, bool withParse = true);
        GS1ExchangeTask LoadAllAsync(string gln, string password, Action<string, bool> changeStatus, Action okResultAction, Action<string> errorResultAction, bool withParse = true);
        /// <summary>
        /// Takes no callbacks, so the caller gets no status or result back from it.
        /// </summary>
        void ProduceGtinSilentInBackground(IEnumerable<DressModel> models);
        void UpdateDateTo(IEnumerable<DressModel> models, DateTime dateNew, Action<string, bool> changeStatus, Action okResultAction, Action<string> errorResultAction);
    }
}
