/*
 * Wraps the shared REST and WebSocket services for the picking-list screens. Most methods build an
 * execservice command, await the request and copy the outcome from the success callback into a
 * local that they return once the await ends. ModifyProductNotFound is the exception and sends a
 * PATCH instead. GetSetup loads LantaVel.Setup and then chains into a full GetPickingLists, and
 * GetCheckStocks reads omnichannel from that setup, so the setup has to be present before a stock
 * lookup. LantaVel.PickingListItems is rebuilt either fully or by merging pushed lists, and each
 * successful rebuild posts "NewPL" on the main thread. Sync_PickingList and RA_App_CallMe return
 * WebSocket registrations whose Engage handlers react to pushed messages, and whose filter
 * attributes merge local values with ones fetched from the server.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Syvatec.Forms.Models;
using Syvatec.Forms.Services;

namespace LantaVel.Forms.Services
{
    /// <summary>
    /// Static facade over the shared REST service for the picking-list workflow. Each call builds
    /// an execservice command string and hands result handling to callbacks. Most methods surface
    /// server errors as alerts on the main thread instead of throwing them.
    /// LantaVel.PickingListItems is the shared list that GetPickingLists and the picking-list push
    /// handler both rebuild.
    /// </summary>
    public static class SyvatecService
    {
        //RA
        public static async Task<Boolean> GetSetup()
        {
            // A setup name was defined?
            if (String.IsNullOrEmpty(LantaVel.RASetup))
                return true;

            // Stays false unless the success callback reaches its assignment. The method reads it
            // only after the awaited request has finished, so a refused or failed response leaves
            // the caller with false.
            var result = false;

            // Awaiting the short delay yields before the dispose and the request, so the rest of
            // GetSetup runs as a continuation rather than inline within the caller's call.
            await Task.Delay(10);

            // The previous setup is disposed before the request goes out. Until the callback
            // assigns a new one, or Load runs on failure, LantaVel.Setup still refers to the
            // disposed object.
            LantaVel.Setup?.Dispose();

            try
            {
                // The command carries the setup name, the two-letter code of the current UI
                // culture (for example it for an Italian culture) and main as 1 when
                // LantaVel.IsMainApplication is set, 0 otherwise. The data type asked for is
                // jsonGetrasetup, which the callback casts back to before storing it.
                await Syvatec.Forms.Services.SyvatecService.RestService.MakeRequest<jsonRootobject, Models.jsonGetrasetup>(
                                                                           Syvatec.Forms.Services.SyvatecService.Connection,
                                                                           $"/execservice.vcmd?commands=OmniCommerce_GetRASetup2 name({LantaVel.RASetup}) language({System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName}) main({(LantaVel.IsMainApplication ? 1 : 0)})",
                                                                           null,
                                                                           async success_result =>
                                                                           {
                                                                               // A refusal falls back to the stored setup and
                                                                               // leaves result false. It returns before the
                                                                               // picking-list refresh, so the lists are not fetched
                                                                               // when the server rejects the setup name.
                                                                               if (!success_result.success)
                                                                               {
                                                                                   // Load is static and its result is not assigned
                                                                                   // here, so LantaVel.Setup is set only if Load does
                                                                                   // that itself.
                                                                                   Models.jsonGetrasetup.Load();
                                                                                   return;
                                                                               }

                                                                               // This result is not wrapped in using, unlike the
                                                                               // other callbacks, because its data becomes the
                                                                               // long-lived LantaVel.Setup. Clearing data below
                                                                               // keeps a later Dispose of the result from reaching
                                                                               // the setup.
                                                                               LantaVel.Setup = success_result.data as Models.jsonGetrasetup;
                                                                               LantaVel.Setup.Save(success_result.raw);
                                                                               success_result.data = null;
                                                                               // result is set before the picking-list refresh is
                                                                               // awaited, so GetSetup reports true for a loaded
                                                                               // setup whatever GetPickingLists returns.
                                                                               result = true;
                                                                               // A successful setup load always chains into a full
                                                                               // refresh, so LantaVel.PickingListItems is rebuilt
                                                                               // every time the setup is fetched. This call checks
                                                                               // RASetup again, which is already known to be
                                                                               // non-empty here.
                                                                               await GetPickingLists();
                                                                           },
                                                                           exception =>
                                                                           {
                                                                               // The error callback rethrows what it receives
                                                                               // instead of handling it. Any exception that leaves
                                                                               // the awaited request lands in the catch below.
                                                                               throw exception;
                                                                           },
                                                                           null,
                                                                           true);
            }
            catch (Exception e)
            {
                // The exception is only written to the console here. Unlike the picking-list and
                // lock calls, no alert is shown to the user.
                Console.WriteLine("SyvatecService.GetSetup: Throw Exceptions "+e.Message);
                // A thrown request ends in the same Load fallback as a refused response, so apart
                // from the console line the two failures leave the same state.
                Models.jsonGetrasetup.Load();
                result = false;
            }
            // true only when the success branch got as far as assigning and saving the new setup.
            return result;
        }

        /// <summary>
        /// Full refresh of LantaVel.PickingListItems for this store and device. It always asks for
        /// all lists. With no setup name defined it does nothing and returns true, as GetSetup
        /// does.
        /// </summary>
        public static async Task<Boolean> GetPickingLists()
        {
            // A setup name was defined?
            if (String.IsNullOrEmpty(LantaVel.RASetup))
                return true;

            // Returned as the callback leaves it: false on a refusal or an exception, and true
            // once the list has been rebuilt.
            var result = false;

            // This overload always asks for every list. The overload taking a Boolean can leave
            // this suffix out, which is how partial pushes are fetched.
            var f = " all(true)";

            try
            {
                // store and device scope the query to this connection's store and this device. f
                // is appended straight after device(...), which is why it starts with a space: for
                // device id D the command ends in device(D) all(true).
                await Syvatec.Forms.Services.SyvatecService.RestService.MakeRequest<jsonRootobject, Models.jsonPickinglists>(
                                                                        Syvatec.Forms.Services.SyvatecService.Connection,
                                                                        $"/execservice.vcmd?commands=OmniCommerce_GetPickingLists store({Syvatec.Forms.Services.SyvatecService.Connection.StoreId}) device({Syvatec.Forms.Services.SyvatecService.DeviceId}){f}",
                                                                        null,
                                                                        async success_result =>
                                                                        {
                                                                            // The whole response is disposed when the callback
                                                                            // body ends, on both the refusal path and the
                                                                            // success path.
                                                                            using (success_result)
                                                                            {
                                                                                // On refusal the shared list is left untouched and
                                                                                // result stays false. An alert appears only when the
                                                                                // server supplied a non-empty message.
                                                                                if (!success_result.success)
                                                                                {
                                                                                    var message = success_result.error?.message;
                                                                                    if (!String.IsNullOrEmpty(message))
                                                                                    {
                                                                                        // The alert is posted to the main thread and not
                                                                                        // awaited by the callback, so GetPickingLists can
                                                                                        // return false before the user dismisses it.
                                                                                        Syvatec.Forms.Syvatec.InvokeOnMainThread(async () =>
                                                                                        {
                                                                                            await Syvatec.Forms.Syvatec.DisplayAlert(Xamarin.Essentials.AppInfo.Name, message, null, Syvatec.Forms.Resources.AppResources.Done);
                                                                                        });
                                                                                    }
                                                                                    return;
                                                                                }


                                                                                // rsp is null when the response data is not a
                                                                                // jsonPickinglists. In that case the code below
                                                                                // still clears the shared list and leaves it empty.
                                                                                using (var rsp = success_result.data as Models.jsonPickinglists)
                                                                                {
                                                                                    // Records which lists already had a notified alert
                                                                                    // before the rebuild. Only the keys are used and the
                                                                                    // 0 values are never read. ToDictionary throws if
                                                                                    // two such items share a pickinglist value.
                                                                                    var until_alerts = LantaVel.PickingListItems
                                                                                        .Where(i => i.alert != null && i.alert.notified)
                                                                                        .ToDictionary(i => i.pickinglist, i => 0);

                                                                                    // The list is cleared before it is refilled, so a
                                                                                    // response with no lists leaves PickingListItems
                                                                                    // empty rather than holding the old entries.
                                                                                    LantaVel.PickingListItems.Clear();
                                                                                    // Lists flagged to_remove are dropped. The server
                                                                                    // can therefore retire a list by returning it with
                                                                                    // that flag, and it will not reappear locally.
                                                                                    if (rsp?.lists?.Length > 0)
                                                                                        LantaVel.PickingListItems.AddRange(rsp.lists.Where(i => !i.to_remove));

                                                                                    // The new items arrive with whatever alert state the
                                                                                    // server sent. Each list that was notified before
                                                                                    // the rebuild gets notified set again. Example: if
                                                                                    // list A was notified and list B was not, then after
                                                                                    // the refresh A's new alert is marked notified and
                                                                                    // B's keeps the server's value. Lists without an
                                                                                    // alert are skipped.
                                                                                    foreach (var i in LantaVel.PickingListItems.Where(i => i.alert != null).ToList())
                                                                                        if (until_alerts.ContainsKey(i.pickinglist))
                                                                                            i.alert.notified = true;

                                                                                    // The items now belong to PickingListItems. Clearing
                                                                                    // lists keeps the using's Dispose of rsp from
                                                                                    // reaching them.
                                                                                    if (rsp != null)
                                                                                        rsp.lists = null;

                                                                                    // NewPL is sent from MessageHub on the main thread
                                                                                    // after every successful rebuild, including one that
                                                                                    // left the list empty.
                                                                                    Syvatec.Forms.Syvatec.InvokeOnMainThread(() =>
                                                                                            Xamarin.Forms.MessagingCenter.Send<Object>(Syvatec.Forms.Services.SyvatecService.MessageHub, "NewPL")
                                                                                    );
                                                                                }
                                                                                // Set inside the using after the message has been
                                                                                // queued, so result is true even when rsp was null
                                                                                // and the list ended up empty.
                                                                                result = true;
                                                                            }

                                                                        },
                                                                        exception =>
                                                                        {
                                                                            // Rethrown as in the other calls, so an exception
                                                                            // from the awaited request arrives in the catch
                                                                            // below.
                                                                            throw exception;
                                                                        });
            }
            catch (Exception e)
            {
                // A thrown request is reported with the exception text and the method returns
                // false. The shared list keeps whatever it held before.
                result = false;
                await Syvatec.Forms.Syvatec.DisplayAlert(e.Message);
            }

            return result;
        }

        /// <summary>
        /// Fetches picking lists and hands them to action on the main thread without touching
        /// PickingListItems, which leaves the merge to the caller, as Sync_PickingList's handler
        /// does. all=true appends all(true), and false sends the command without it. Unlike the
        /// parameterless overload, it has no check on RASetup and returns nothing to await on
        /// success.
        /// </summary>
        public static async Task GetPickingLists(Boolean all, Action<Models.jsonPickinglists> action)
        {
            var f = String.Empty;
            if (all)
                f = " all(true)";

            try
            {
                await Syvatec.Forms.Services.SyvatecService.RestService.MakeRequest<jsonRootobject, Models.jsonPickinglists>(
                                                                        Syvatec.Forms.Services.SyvatecService.Connection,
                                                                        $"/execservice.vcmd?commands=OmniCommerce_GetPickingLists store({Syvatec.Forms.Services.SyvatecService.Connection.StoreId}) device({Syvatec.Forms.Services.SyvatecService.DeviceId}){f}",
                                                                        null,
                                                                        async success_result =>
                                                                        {
                                                                            // On refusal action is never called, so a caller
                                                                            // waiting on it gets no signal beyond the optional
                                                                            // alert. The response is still disposed.
                                                                            if (!success_result.success)
                                                                            {
                                                                                using (success_result)
                                                                                {
                                                                                    var message = success_result.error?.message;
                                                                                    if (!String.IsNullOrEmpty(message))
                                                                                    {
                                                                                        Syvatec.Forms.Syvatec.InvokeOnMainThread(async () =>
                                                                                        {
                                                                                            await Syvatec.Forms.Syvatec.DisplayAlert(Xamarin.Essentials.AppInfo.Name, message, null, Syvatec.Forms.Resources.AppResources.Done);
                                                                                        });
                                                                                    }
                                                                                }
                                                                            }
                                                                            else
                                                                                Syvatec.Forms.Syvatec.InvokeOnMainThread(() =>
                                                                                {
                                                                                    // The response is disposed only after action
                                                                                    // returns. action receives null when the data is not
                                                                                    // a jsonPickinglists, and anything it keeps past its
                                                                                    // return has been through that Dispose unless it
                                                                                    // detaches it first, as Sync_PickingList does by
                                                                                    // clearing lists.
                                                                                    using (success_result)
                                                                                        action(success_result.data as Models.jsonPickinglists);
                                                                                });
                                                                        },
                                                                        exception =>
                                                                        {
                                                                            throw exception;
                                                                        });
            }
            catch (Exception e)
            {
                // Exceptions end in an alert with the exception text, and action is not called.
                await Syvatec.Forms.Syvatec.DisplayAlert(e.Message);
            }
        }

        /// <summary>
        /// Posts the picking-list confirmation with json passed as MakeRequest's last argument. On
        /// success action receives true on the main thread, and on refusal error runs there
        /// instead. There is no catch, so an exception from the awaited request reaches the caller.
        /// </summary>
        public static async Task SavePickingList(String json, Action<Boolean> action, Action error)
        {
            await Syvatec.Forms.Services.SyvatecService.RestService.MakeRequest<jsonRootobject, jsonRootobject>(
                                                                                    Syvatec.Forms.Services.SyvatecService.Connection,
                                                                                     "/execservice.vcmd?commands=OmniCommerce_ConfirmPickingList",
                                                                                     null,
                                                                                     async success_result =>
                                                                                     {
                                                                                         using (success_result)
                                                                                         {
                                                                                             if (!success_result.success)
                                                                                             {
                                                                                                 var message = success_result.error?.message;

                                                                                                 // error is called before the alert is awaited, so
                                                                                                 // the caller's failure handling runs while the alert
                                                                                                 // is still showing. It runs even when the server
                                                                                                 // gives no message and no alert appears.
                                                                                                 Syvatec.Forms.Syvatec.InvokeOnMainThread(async () =>
                                                                                                 {
                                                                                                     error();

                                                                                                     if (!String.IsNullOrEmpty(message))
                                                                                                         await Syvatec.Forms.Syvatec.DisplayAlert(Xamarin.Essentials.AppInfo.Name, message, null, Syvatec.Forms.Resources.AppResources.Done);
                                                                                                 });
                                                                                                 return;
                                                                                             }


                                                                                             Syvatec.Forms.Syvatec.InvokeOnMainThread(() =>
                                                                                             {
                                                                                                 // action is only ever passed true. Failure is
                                                                                                 // signalled through error, never through
                                                                                                 // action(false).
                                                                                                 action(true);
                                                                                             });
                                                                                         }
                                                                                     },
                                                                                     exception =>
                                                                                     {
                                                                                         throw exception;
                                                                                     },
                                                                                     json);
        }

        /// <summary>
        /// Asks the server to lock one picking list, using this device's id as lockid and the
        /// connection's lock session. Returns true only if the server accepts. A refusal shows the
        /// server's message and an exception shows its text, and both return false.
        /// </summary>
        public static async Task<Boolean> Lock(String pickinglist)
        {
            var result = false;
            try
            {
                // Only Lock sends locksession. UnLock identifies the lock by lockid and elementids
                // alone, so the same device id has to be used on both sides.
                await Syvatec.Forms.Services.SyvatecService.RestService.MakeRequest<jsonRootobject, Models.jsonLock>(
                                                                        Syvatec.Forms.Services.SyvatecService.Connection,
                                                                        $"/execservice.vcmd?commands=Lock lockid({Syvatec.Forms.Services.SyvatecService.DeviceId}) locksession({Syvatec.Forms.Services.SyvatecService.Connection.LockSession}) elementids({pickinglist})",
                                                                        null,
                                                                        async success_result =>
                                                                        {
                                                                            using (success_result)
                                                                            {
                                                                                if (!success_result.success)
                                                                                {
                                                                                    // The server's reason for the refusal is shown, as the other calls show theirs.
                                                                                    var message = success_result.error?.message;
                                                                                    if (!String.IsNullOrEmpty(message))
                                                                                        Syvatec.Forms.Syvatec.InvokeOnMainThread(async () => await Syvatec.Forms.Syvatec.DisplayAlert(Xamarin.Essentials.AppInfo.Name, message, null, Syvatec.Forms.Resources.AppResources.Done));
                                                                                    result = false;
                                                                                    return;
                                                                                }

                                                                                result = true;
                                                                            }
                                                                        },
                                                                        exception =>
                                                                        {
                                                                            throw exception;
                                                                        });
            }
            catch (Exception e)
            {
                result = false;
                await Syvatec.Forms.Syvatec.DisplayAlert(e.Message);
            }

            return result;
        }

        /// <summary>
        /// Releases this device's lock on a picking list. A refusal returns false without any
        /// alert, and only an exception shows one.
        /// </summary>
        public static async Task<Boolean> UnLock(String pickinglist)
        {
            var result = false;

            try
            {
                await Syvatec.Forms.Services.SyvatecService.RestService.MakeRequest<jsonRootobject, jsonRootobject>(
                                                                        Syvatec.Forms.Services.SyvatecService.Connection,
                                                                        $"/execservice.vcmd?commands=UnLock lockid({Syvatec.Forms.Services.SyvatecService.DeviceId}) elementids({pickinglist})",
                                                                        null,
                                                                        async success_result =>
                                                                        {
                                                                            using (success_result)
                                                                            {
                                                                                if (!success_result.success)
                                                                                {
                                                                                    result = false;
                                                                                    return;
                                                                                }

                                                                                result = true;
                                                                            }
                                                                        },
                                                                        exception =>
                                                                        {
                                                                            throw exception;
                                                                        });
            }
            catch (Exception e)
            {
                result = false;
                await Syvatec.Forms.Syvatec.DisplayAlert(e.Message);
            }

            return result;
        }

        /// <summary>
        /// Sends a picking-list status update with json as the payload. The callbacks follow the
        /// same pattern as SavePickingList: action(true) on success, and on refusal error followed
        /// by an optional alert, both on the main thread. There is no catch here either.
        /// </summary>
        public static async Task UpdatePLStatus(String json, Action<Boolean> action, Action error)
        {
            await Syvatec.Forms.Services.SyvatecService.RestService.MakeRequest<jsonRootobject, jsonRootobject>(
                                                                                    Syvatec.Forms.Services.SyvatecService.Connection,
                                                                                     "/execservice.vcmd?commands=OmniCommerce_UpdatePLStatus",
                                                                                     null,
                                                                                     async success_result =>
                                                                                     {
                                                                                         using (success_result)
                                                                                         {
                                                                                             if (!success_result.success)
                                                                                             {
                                                                                                 var message = success_result.error?.message;

                                                                                                 Syvatec.Forms.Syvatec.InvokeOnMainThread(async () =>
                                                                                                 {
                                                                                                     error();

                                                                                                     if (!String.IsNullOrEmpty(message))
                                                                                                         await Syvatec.Forms.Syvatec.DisplayAlert(Xamarin.Essentials.AppInfo.Name, message, null, Syvatec.Forms.Resources.AppResources.Done);
                                                                                                 });

                                                                                                 return;
                                                                                             }

                                                                                             Syvatec.Forms.Syvatec.InvokeOnMainThread(() =>
                                                                                             {
                                                                                                 action(true);
                                                                                             });
                                                                                         }
                                                                                     },
                                                                                     exception =>
                                                                                     {
                                                                                         throw exception;
                                                                                     },
                                                                                     json);
        }

        /// <summary>
        /// Checks a gift-card barcode against a picking list and returns the barcode found in the
        /// response, or null when the server refuses. Nothing catches exceptions here, so they
        /// reach the caller.
        /// </summary>
        public static async Task<String> GiftCardQuery(String pickinglist, String barcode)
        {
            String result = null;

            await Syvatec.Forms.Services.SyvatecService.RestService.MakeRequest<jsonRootobject, Models.jsonGiftcardquery>(
                                                                                    Syvatec.Forms.Services.SyvatecService.Connection,
                                                                                     $"/execservice.vcmd?commands=OmniCommerce_GiftCardQuery pl({pickinglist}) barcode({barcode})",
                                                                                     null,
                                                                                     async success_result =>
                                                                                     {
                                                                                         using (success_result)
                                                                                         {
                                                                                             if (!success_result.success)
                                                                                             {
                                                                                                 var message = success_result.error?.message;
                                                                                                 // The method still returns null after this alert. A
                                                                                                 // caller cannot tell a refusal that had no message
                                                                                                 // apart from one that had.
                                                                                                 if (!String.IsNullOrEmpty(message))
                                                                                                 {
                                                                                                     Syvatec.Forms.Syvatec.InvokeOnMainThread(async () => { await Syvatec.Forms.Syvatec.DisplayAlert(Xamarin.Essentials.AppInfo.Name, message, null, Syvatec.Forms.Resources.AppResources.Done); });
                                                                                                 }

                                                                                                 return;
                                                                                             }


                                                                                             result = (success_result.data as Models.jsonGiftcardquery).barcode;
                                                                                         }
                                                                                     },
                                                                                     exception =>
                                                                                     {
                                                                                         throw exception;
                                                                                     });

            // null means the server refused. Any other value is the barcode the response carried.
            return result;
        }

        /// <summary>
        /// Builds the WebSocket registration for pickinglistupdate pushes. It returns null when no
        /// setup name is defined or no user is logged in, so callers must handle null.
        /// </summary>
        public static async Task<Syvatec.Forms.Services.WebSocket.WebSocketRegisterClass> Sync_PickingList()
        {
            //Not Setup
            if (String.IsNullOrEmpty(LantaVel.RASetup))
                return null;
            //User not login
            if (Syvatec.Forms.Services.SyvatecService.UserInfo == null)
                return null;

            // The same id names the registration and the attribute set fetched from the server
            // below.
            var id = "RA_App_PickingListUpdate";
            var result = new Syvatec.Forms.Services.WebSocket.WebSocketRegisterClass
            {
                Id = id,
                MessageMethod = "pickinglistupdate",
                Engage = (obj) =>
                {
                    var sync_message = obj as Syvatec.Forms.Services.WebSocket.Objects.jsonWsPickingListUpdate;
                    // update_all defaults to true when the message or its payload is missing or
                    // not of the expected type, so an unreadable push causes a full refresh. The
                    // fetch is started without being awaited, so Engage returns before the lists
                    // arrive and the handler below runs later on the main thread.
                    GetPickingLists(sync_message?.pickinglistupdate?.update_all ?? true, (Models.jsonPickinglists lists) =>
                                                                                                          {
                                                                                                              // An empty or missing response changes nothing.
                                                                                                              // PickingListItems is not cleared and no NewPL is
                                                                                                              // sent, unlike in the parameterless GetPickingLists.
                                                                                                              if (lists?.lists?.Length > 0)
                                                                                                              {
                                                                                                                  String notification = null;
                                                                                                                  Int32 new_items = 0;

                                                                                                                  // The same update_all default is tested again, so
                                                                                                                  // this branch matches the all flag the fetch was
                                                                                                                  // made with.
                                                                                                                  if (!(sync_message?.pickinglistupdate?.update_all ?? true))
                                                                                                                  {
                                                                                                                      var comparer = new Models.PickinglistmasterComparer();
                                                                                                                      // Local lists that PickinglistmasterComparer matches
                                                                                                                      // to pushed ones are removed, and the pushed lists
                                                                                                                      // not flagged to_remove are appended. Example: local
                                                                                                                      // A and B with pushed B (to_remove) and C leaves A
                                                                                                                      // and C. Local lists absent from the push stay as
                                                                                                                      // they are and keep their alert state.
                                                                                                                      var intersect = LantaVel.PickingListItems.Intersect(lists.lists, comparer);
                                                                                                                      LantaVel.PickingListItems.RemoveAll(i => intersect.Contains(i, comparer));
                                                                                                                      LantaVel.PickingListItems.AddRange(lists.lists.Where(i => !i.to_remove));


                                                                                                                      // Counts pushed lists flagged to_engage, including
                                                                                                                      // any that are also flagged to_remove. A count of 1
                                                                                                                      // gives the singular resource text, and a count of 3
                                                                                                                      // gives the plural format with 3 filled in.
                                                                                                                      new_items = lists.lists.Where(i => i.to_engage).Count();
                                                                                                                      if (new_items > 0)
                                                                                                                          notification = new_items == 1 ? global::LantaVel.Forms.Resources.AppResources.ThereIsANewPickingListToManage : String.Format(global::LantaVel.Forms.Resources.AppResources.ThereAre_NewPickingListsToManage, new_items);

                                                                                                                      // lists is detached from its items before it is
                                                                                                                      // disposed, so the pushed items just appended to
                                                                                                                      // PickingListItems are not reached by the dispose.
                                                                                                                      lists.lists = null;
                                                                                                                      lists.Dispose();

                                                                                                                      Syvatec.Forms.Syvatec.InvokeOnMainThread(() =>
                                                                                                                              Xamarin.Forms.MessagingCenter.Send<Object>(Syvatec.Forms.Services.SyvatecService.MessageHub, "NewPL")
                                                                                                                      );
                                                                                                                  }
                                                                                                                  else
                                                                                                                  {
                                                                                                                      // The full branch repeats GetPickingLists' rebuild:
                                                                                                                      // notified alerts are remembered by pickinglist, the
                                                                                                                      // list is cleared and refilled without to_remove
                                                                                                                      // items, and remembered lists get notified set
                                                                                                                      // again.
                                                                                                                      var until_alerts = LantaVel.PickingListItems
                                                                                                                              .Where(i => i.alert != null && i.alert.notified)
                                                                                                                              .ToDictionary(i => i.pickinglist, i => 0);

                                                                                                                      LantaVel.PickingListItems.Clear();
                                                                                                                      LantaVel.PickingListItems.AddRange(lists.lists.Where(i => !i.to_remove));

                                                                                                                      foreach (var i in LantaVel.PickingListItems.Where(i => i.alert != null).ToList())
                                                                                                                          if (until_alerts.ContainsKey(i.pickinglist))
                                                                                                                              i.alert.notified = true;


                                                                                                                      // The engage count uses the whole response here too,
                                                                                                                      // so a full refresh announces every list flagged
                                                                                                                      // to_engage and not only the newly arrived ones.
                                                                                                                      new_items = lists.lists.Where(i => i.to_engage).Count();
                                                                                                                      if (new_items > 0)
                                                                                                                          notification = new_items == 1 ? global::LantaVel.Forms.Resources.AppResources.ThereIsANewPickingListToManage : String.Format(global::LantaVel.Forms.Resources.AppResources.ThereAre_NewPickingListsToManage, new_items);


                                                                                                                      lists.lists = null;
                                                                                                                      lists.Dispose();

                                                                                                                      Syvatec.Forms.Syvatec.InvokeOnMainThread(() =>
                                                                                                                              Xamarin.Forms.MessagingCenter.Send<Object>(Syvatec.Forms.Services.SyvatecService.MessageHub, "NewPL")
                                                                                                                      );
                                                                                                                  }

                                                                                                                  // The notification is shown after the list is
                                                                                                                  // updated and NewPL is queued. It goes through the
                                                                                                                  // INotificationService that DependencyService
                                                                                                                  // resolves.
                                                                                                                  if (!String.IsNullOrEmpty(notification))
                                                                                                                      Xamarin.Forms.DependencyService.Get<Syvatec.Forms.Services.INotificationService>().Show(notification);
                                                                                                              }
                                                                                                          });
                }
            };
            // store and deviceid are set first, so server attributes with the same names, merged
            // below, cannot replace them.
            result.Attributes = new System.Collections.Generic.Dictionary<String, String[]>
            {
                { "store", new[] { Syvatec.Forms.Services.SyvatecService.Connection.StoreId }},
                { "deviceid",  new[] { Syvatec.Forms.Services.SyvatecService.DeviceId }}
            };


            // Attributes are fetched per registration id and the logged-in user's usercode. A null
            // result leaves only the local attributes and does not change the polling time.
            var attributes = await Syvatec.Forms.Services.SyvatecService.GetServiceAttributes(id, Syvatec.Forms.Services.SyvatecService.UserInfo.usercode);
            if (attributes != null)
            {
                // Only names not already present are added, so a server attribute that repeats a
                // name is dropped.
                foreach (var i in attributes.attributes)
                    if (!result.Attributes.ContainsKey(i.name))
                        result.Attributes.Add(i.name, i.values);
                // The shared polling time can only go down here. With PollingTime at 30, a server
                // value of 10 sets it to 10 and a server value of 60 leaves it at 30. It stays
                // lowered for later registrations because it lives on WebSocketService.
                if (attributes.polling < Syvatec.Forms.Services.SyvatecService.WebSocketService.PollingTime)
                    Syvatec.Forms.Services.SyvatecService.WebSocketService.PollingTime = attributes.polling;
            }

            return result;
        }

        /// <summary>
        /// Fetches one picking list's details for the current setup and passes them to action on
        /// the main thread, then disposes the response after action returns. A refusal shows the
        /// optional alert and never calls action. Without a catch, exceptions reach the caller.
        /// </summary>
        public static async Task GetPickingList(String picking, Action<Models.jsonPickinglist> action)
        {
            await Syvatec.Forms.Services.SyvatecService.RestService.MakeRequest<jsonRootobject, Models.jsonPickinglist>(
                                                                    Syvatec.Forms.Services.SyvatecService.Connection,
                                                                    $"/execservice.vcmd?commands=OmniCommerce_GetPickingListInfo pl({picking}) setup({LantaVel.RASetup})",
                                                                    null,
                                                                    async success_result =>
                                                                    {
                                                                        if (!success_result.success)
                                                                        {
                                                                            using (success_result)
                                                                            {
                                                                                var message = success_result.error?.message;
                                                                                if (!String.IsNullOrEmpty(message))
                                                                                {
                                                                                    Syvatec.Forms.Syvatec.InvokeOnMainThread(async () =>
                                                                                    {
                                                                                        await Syvatec.Forms.Syvatec.DisplayAlert(Xamarin.Essentials.AppInfo.Name, message, null, Syvatec.Forms.Resources.AppResources.Done);
                                                                                    });
                                                                                }
                                                                            }
                                                                        }
                                                                        else
                                                                            Syvatec.Forms.Syvatec.InvokeOnMainThread(() =>
                                                                            {
                                                                                using (success_result)
                                                                                    action(success_result.data as Models.jsonPickinglist);
                                                                            });
                                                                    },
                                                                    exception =>
                                                                    {
                                                                        throw exception;
                                                                    });
        }

        /// <summary>
        /// With a barcode, it stores that tracking number on the document key and returns OK.
        /// Without one, it only looks up the document and returns the picking list from the
        /// response. null means the server refused.
        /// </summary>
        public static async Task<String> SaveTracking(String key, String barcode = "")
        {
            String result = null;

            // key fills {0} and barcode fills {1}. The lookup format has no {1}, so barcode is
            // ignored there. Example: key D1 with barcode T9 gives doc_number(D1)
            // tracking_number(T9), and key D1 with no barcode gives doc_number(D1).
            var commands = "/execservice.vcmd?commands=OmniCommerce_SaveTracking doc_number({0})";
            // A null or empty barcode takes the lookup command, as the check below expects.
            if (!String.IsNullOrEmpty(barcode))
                commands = "/execservice.vcmd?commands=OmniCommerce_SaveTracking doc_number({0}) tracking_number({1})";

            await Syvatec.Forms.Services.SyvatecService.RestService.MakeRequest<jsonRootobject, Models.jsonSavetracking>(
                                                                                    Syvatec.Forms.Services.SyvatecService.Connection,
                                                                                    String.Format(commands, key, barcode),
                                                                                     null,
                                                                                     async success_result =>
                                                                                     {
                                                                                         using (success_result)
                                                                                         {
                                                                                             if (!success_result.success)
                                                                                             {
                                                                                                 var message = success_result.error?.message;
                                                                                                 if (!String.IsNullOrEmpty(message))
                                                                                                 {
                                                                                                     Syvatec.Forms.Syvatec.InvokeOnMainThread(async () =>
                                                                                                     {
                                                                                                         await Syvatec.Forms.Syvatec.DisplayAlert(Xamarin.Essentials.AppInfo.Name, message, null, Syvatec.Forms.Resources.AppResources.Done);
                                                                                                     });
                                                                                                 }

                                                                                                 return;
                                                                                             }


                                                                                             // The same emptiness test that chose the command
                                                                                             // decides the return value, so a save returns the
                                                                                             // literal OK without reading the response data.
                                                                                             if (String.IsNullOrEmpty(barcode))
                                                                                                 result = (success_result.data as Models.jsonSavetracking).pickinglist;
                                                                                             else
                                                                                                 result = "OK";
                                                                                         }
                                                                                     },
                                                                                     exception =>
                                                                                     {
                                                                                         throw exception;
                                                                                     });

            return result;
        }

        /// <summary>
        /// Lists the products marked as not found for a store under the current setup, or only
        /// those matching barcode when one is given. Returns null on refusal, and exceptions reach
        /// the caller.
        /// </summary>
        public static async Task<Models.jsonNotfoundsquery[]> GetProductsNotFound(String storeid, String barcode = "")
        {
            Models.jsonNotfoundsquery[] result = null;

            // storeid is taken from the argument, not from the connection's StoreId that the other
            // commands use, so the caller chooses the store.
            var commands = "/execservice.vcmd?commands=OmniCommerce_GetProductsNotFound store(" + storeid + ") setup(" + LantaVel.RASetup + ")";
            // As in SaveTracking, a null barcode asks for the whole list too.
            if (!String.IsNullOrEmpty(barcode))
                commands = "/execservice.vcmd?commands=OmniCommerce_GetProductsNotFound store(" + storeid + ") barcode(" + barcode + ") setup(" + LantaVel.RASetup + ")";

            await Syvatec.Forms.Services.SyvatecService.RestService.MakeRequest<jsonRootobject, Models.jsonNotfoundsquery[]>(
                                                                                    Syvatec.Forms.Services.SyvatecService.Connection,
                                                                                    commands,
                                                                                     null,
                                                                                     async success_result =>
                                                                                     {
                                                                                         if (!success_result.success)
                                                                                         {
                                                                                             using (success_result)
                                                                                             {
                                                                                                 var message = success_result.error?.message;
                                                                                                 if (!String.IsNullOrEmpty(message))
                                                                                                 {
                                                                                                     Syvatec.Forms.Syvatec.InvokeOnMainThread(async () =>
                                                                                                     {
                                                                                                         await Syvatec.Forms.Syvatec.DisplayAlert(Xamarin.Essentials.AppInfo.Name, message, null, Syvatec.Forms.Resources.AppResources.Done);
                                                                                                     });
                                                                                                 }
                                                                                             }
                                                                                         }
                                                                                         else
                                                                                         {
                                                                                             // The data is converted to an array and then
                                                                                             // detached from the response, which is not disposed
                                                                                             // on this path, so the returned array no longer
                                                                                             // hangs off it.
                                                                                             result = success_result.data.ToArray<Models.jsonNotfoundsquery>();
                                                                                             success_result.data = null;
                                                                                         }
                                                                                     },
                                                                                     exception =>
                                                                                     {
                                                                                         throw exception;
                                                                                     });

            return result;
        }


        /// <summary>
        /// Sends json as a PATCH through MakeRestRequest instead of the execservice command path.
        /// Success is reported as the absence of an error key in the response dictionary, so a
        /// response containing error, even with an empty value, returns false. The -1 and the three
        /// nulls are passed through unchanged.
        /// </summary>
        public static async Task<Boolean> ModifyProductNotFound(String json)
        {
            var result = false;

            await Syvatec.Forms.Services.SyvatecService.RestService.MakeRestRequest(
                                                                                    Syvatec.Forms.Services.SyvatecService.Connection,
                                                                                    System.Net.Http.HttpMethod.Patch,
                                                                                    $"k" + "OmniCommerce_ProductNotFound", null, null, null,
                                                                                     async success_result =>
                                                                                     {
                                                                                         result = !success_result.ContainsKey("error");
                                                                                     },
                                                                                     exception =>
                                                                                     {
                                                                                         throw exception;
                                                                                     }, -1, json);
            return result;
        }

        /// <summary>
        /// Raises a help call for this store, user and device with a reference supplied by the
        /// caller. Returns an empty string when the server accepts, the server's message when it
        /// refuses, and the exception text after an alert when the request throws, so callers test
        /// for an empty string.
        /// </summary>
        public static async Task<String> CallMe(String reference)
        {
            var result = String.Empty;

            try
            {
                await Syvatec.Forms.Services.SyvatecService.RestService.MakeRequest<jsonRootobject, jsonRootobject>(
                                                                       Syvatec.Forms.Services.SyvatecService.Connection,
                                                                       $"/execservice.vcmd?commands=OmniCommerce_TotemHelp storeid({Syvatec.Forms.Services.SyvatecService.Connection.StoreId}) user({Syvatec.Forms.Services.SyvatecService.Connection.UserName}) deviceid({Syvatec.Forms.Services.SyvatecService.DeviceId}) reference({reference})",
                                                                       null,
                                                                       async success_result =>
                                                                       {
                                                                           using (success_result)
                                                                               if (!success_result.success)
                                                                               {
                                                                                   result = success_result.error.message;
                                                                               }
                                                                       },
                                                                       exception =>
                                                                       {
                                                                           throw exception;
                                                                       });
            }
            catch (Exception e)
            {
                await Syvatec.Forms.Syvatec.DisplayAlert(e.Message);
                result = e.Message;
            }

            return result;
        }

        /// <summary>
        /// Takes a help call: the server tells every device of the store that it is managed. Gives the
        /// server's message when it refuses, else an empty string.
        /// </summary>
        public static async Task<String> ManageCallMe(String messageid)
        {
            var result = String.Empty;
            // The error callback stores the exception text instead of rethrowing it, so transport
            // failures also come back as a non-empty string and nothing is thrown to the caller.
            await Syvatec.Forms.Services.SyvatecService.RestService.MakeRequest<jsonRootobject, jsonRootobject>(
                                                                   Syvatec.Forms.Services.SyvatecService.Connection,
                                                                   $"/execservice.vcmd?commands=OmniCommerce_TotemHelpManaged messageid({messageid}) user({Syvatec.Forms.Services.SyvatecService.Connection.UserName})",
                                                                   null,
                                                                   async success_result =>
                                                                   {
                                                                       using (success_result)
                                                                           if (!success_result.success)
                                                                               result = success_result.error.message;
                                                                   },
                                                                   exception => result = exception.Message);
            return result;
        }

        /// <summary>
        /// Builds the WebSocket registration for callme pushes, returning null without a setup name
        /// or a logged-in user. Unlike Sync_PickingList, its attributes also carry the user id.
        /// </summary>
        public static async Task<Syvatec.Forms.Services.WebSocket.WebSocketRegisterClass> RA_App_CallMe()
        {
            //Not Setup
            if (String.IsNullOrEmpty(LantaVel.RASetup))
                return null;
            //User not login
            if (Syvatec.Forms.Services.SyvatecService.UserInfo == null)
                return null;

            var id = "RA_App_CallMe";
            var result = new Syvatec.Forms.Services.WebSocket.WebSocketRegisterClass
            {
                Id = id,
                MessageMethod = "callme",
                Engage = (obj) =>
                {
                    var callme_message = obj as Syvatec.Forms.Services.WebSocket.Objects.jsonWsCallme;
                    // The whole handler runs on the main thread because it reads and changes the
                    // items of LantaVel.CallMe_Request's view model.
                    Syvatec.Forms.Syvatec.InvokeOnMainThread(() =>
                    {
                        // A managed message removes the call. A new message is added only if no
                        // queued item has the same envelope messageid, so a repeated push does not
                        // queue the same call twice.
                        if (callme_message.callme.managed)
                            LantaVel.RemoveCallMe(callme_message);
                        else
                        {
                            if (!LantaVel.CallMe_Request.ViewModel.ItemsSource.Any(i => i.envelope.messageid == callme_message.envelope.messageid))
                                LantaVel.SetCallMe(callme_message);
                        }
                    });

                }
            };
            // store, userid and deviceid are local and win over server attributes of the same
            // name, which are merged afterwards.
            result.Attributes = new System.Collections.Generic.Dictionary<String, String[]>
                {
                    { "store", new[] { Syvatec.Forms.Services.SyvatecService.Connection.StoreId }},
                    { "userid", new[] { Syvatec.Forms.Services.SyvatecService.UserInfo.userid }},
                    { "deviceid", new[] { Syvatec.Forms.Services.SyvatecService.DeviceId }}
                };

            var attributes = await Syvatec.Forms.Services.SyvatecService.GetServiceAttributes(id, Syvatec.Forms.Services.SyvatecService.UserInfo.usercode);
            if (attributes != null)
            {
                foreach (var i in attributes.attributes)
                    if (!result.Attributes.ContainsKey(i.name))
                        result.Attributes.Add(i.name, i.values);
                // Same polling rule as Sync_PickingList: the shared value is only ever lowered.
                if (attributes.polling < Syvatec.Forms.Services.SyvatecService.WebSocketService.PollingTime)
                    Syvatec.Forms.Services.SyvatecService.WebSocketService.PollingTime = attributes.polling;
            }

            return result;
        }

        /// <summary>
        /// Lists the available setup records through an incremental search on the connection it is
        /// given, which may differ from the shared one. It reads no LantaVel setting. Refusals are
        /// thrown as exceptions carrying the server's message, with no alert and no catch.
        /// </summary>
        public static async Task<Syvatec.Forms.Models.DynamicObject[]> GetRA_AppSetup(Syvatec.Forms.Models.Connection connection)
        {
            Syvatec.Forms.Models.DynamicObject[] result = null;

            await Syvatec.Forms.Services.SyvatecService.RestService.MakeRequest<jsonRootobject, jsonProcessView>(
                                                                                connection,
                                                                                "/execservice.vcmd?commands=incrementalsearch%20class(kOmniCommerceRASetup)%20limit(0)",
                                                                                null,
                                                                                async success_result =>
                                                                                {
                                                                                    if (!success_result.success)
                                                                                    {
                                                                                        throw new System.Exception(success_result.error.message);
                                                                                    }

                                                                                    // The records are moved out to result and the view's
                                                                                    // reference is cleared, so the response no longer
                                                                                    // holds the array the caller receives.
                                                                                    result = (success_result.data as jsonProcessView).records;

                                                                                    (success_result.data as jsonProcessView).records = null;
                                                                                },
                                                                                exception =>
                                                                                {
                                                                                    throw exception;
                                                                                });

            return result;
        }

        /// <summary>
        /// Stock lookup for the current store on the setup's omnichannel, always with
        /// skip_rules(true). code takes precedence over barcode when both are given. It needs
        /// LantaVel.Setup to be loaded, because omnichannel is read from it.
        /// </summary>
        public static async Task<Models.jsonCheckStocks> GetCheckStocks(String code, String barcode)
        {
            Models.jsonCheckStocks result = null;

            String commands;
            // Example: code 123 with barcode 456 gives code(123), while an empty code with barcode
            // 456 gives barcode(456). With both empty, the barcode form is sent with barcode().
            if (!String.IsNullOrEmpty(code))
                commands = "/execservice.vcmd?commands=OmniCommerce_GetCheckStocks store(" + Syvatec.Forms.Services.SyvatecService.Connection.StoreId + ") code(" + code + ") channel(" + LantaVel.Setup.omnichannel + ") skip_rules(true)";
            else
                commands = "/execservice.vcmd?commands=OmniCommerce_GetCheckStocks store(" + Syvatec.Forms.Services.SyvatecService.Connection.StoreId + ") barcode(" + barcode + ") channel(" + LantaVel.Setup.omnichannel + ") skip_rules(true)";

            await Syvatec.Forms.Services.SyvatecService.RestService.MakeRequest<jsonRootobject, Models.jsonCheckStocks>(
                                                                                    Syvatec.Forms.Services.SyvatecService.Connection,
                                                                                     commands,
                                                                                     null,
                                                                                     async success_result =>
                                                                                     {
                                                                                         if (!success_result.success)
                                                                                         {
                                                                                             using (success_result)
                                                                                             {
                                                                                                 var message = success_result.error.message;
                                                                                                 if (!String.IsNullOrEmpty(message))
                                                                                                 {
                                                                                                     Syvatec.Forms.Syvatec.InvokeOnMainThread(async () =>
                                                                                                     {
                                                                                                         await Syvatec.Forms.Syvatec.DisplayAlert(Xamarin.Essentials.AppInfo.Name, message, null, Syvatec.Forms.Resources.AppResources.Done);
                                                                                                     });
                                                                                                 }
                                                                                             }
                                                                                         }
                                                                                         else
                                                                                         {
                                                                                             // The response data is returned and detached from
                                                                                             // the result, so it is handed over to the caller. On
                                                                                             // refusal the result stays null after the optional
                                                                                             // alert.
                                                                                             result = success_result.data as Models.jsonCheckStocks;
                                                                                             success_result.data = null;
                                                                                         }
                                                                                     },
                                                                                     exception =>
                                                                                     {
                                                                                         throw exception;
                                                                                     });

            return result;
        }
    }
}
