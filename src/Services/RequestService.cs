/*
 * Keeps pending server menu requests in one static list shared under a single lock, sends each to
 * its owner's client, and dispatches the client's reply. ProcessRequest runs the request's named
 * static callback on the RequestCallbacks class with the chosen reply, then removes the request
 * from the list whether the callback succeeds or throws.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using REDLib;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.GameObjects.Characters;
using REDLib.Networking.Messages.Structures.Menu;

namespace ZoneServer.Services
{
    internal class RequestService
    {
        private static readonly FastList<Request> ActiveRequests = new FastList<Request>();
        private static readonly object RequestLock = new object();

        public static void AddRequest(Request Request)
        {
            lock (RequestLock)
            {
                Request.Owner.ActiveRequest = Request;

                SendRequest(Request);
            }
        }

        public static void ProcessRequest(Request Request, byte Reply)
        {
            if (Request == null)
                return;

            // The owner's mark is cleared before the list check, so even a reply to a request that
            // is no longer listed frees the owner.
            Request.Owner.ActiveRequest = null;

            lock(RequestLock)
                if (!ActiveRequests.Contains(Request)) return;

            try
            {
                // If this class is not found, GetMethod throws and the catch logs a warning; an
                // unknown method name only skips the call.
                var callbackClass = Assembly.GetEntryAssembly().GetType("ZoneServer.Callbacks.RequestCallbacks");
                var callback = callbackClass.GetMethod(Request.Callback);
                if (callback != null)
                    callback.Invoke(null, new object[] { Request, Request.Replies[Reply] });
            }
            catch (Exception e)
            {
                Log.Warn($"Process request exception: {e}");
            }
            finally
            {
                lock (RequestLock)
                    RemoveRequest(Request);
            }
        }

        /// <summary>
        /// Callers must already hold RequestLock, and a request that is already listed is not sent
        /// again.
        /// </summary>
        private static void SendRequest(Request Request)
        {
            if (ActiveRequests.Contains(Request)) return;

            ActiveRequests.Add(Request);

            new PROTO_NC_MENU_SERVERMENU_REQ(Request).Send(Request.Owner, true);
        }

        private static void RemoveRequest(Request Request)
        {
            if (Request == null)
                return;

            lock(RequestLock)
                if (ActiveRequests.Contains(Request))
                    ActiveRequests.Remove(Request);
        }
    }
}
