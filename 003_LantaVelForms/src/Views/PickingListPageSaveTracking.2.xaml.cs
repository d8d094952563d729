/*
 * Gives the page a set of static accessors over one jsonPickinglistdetail item, all nested in dl.
 * For each property read there is a getter that returns the value together with a flag, and the
 * flag is true only when the item was non-null. Each getter is followed by a companion that hands
 * back the item, or for price the item's price, typed as object. Some properties also have a
 * setter that writes only when the item is non-null. A null item never makes a getter throw: it
 * yields the tuple default, such as (null, false) or (0, false), and the price text read fails
 * soft at either of its two levels.
 */
namespace LantaVel.Forms.Views
{
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using global::LantaVel.Forms.Models;
    using global::LantaVel.Forms.Services;
    using global::LantaVel.Forms.ViewModels;
    using global::LantaVel.Forms.Views;
    using Syvatec.Forms.ViewModels;
    using Syvatec.Forms.Services;
    public partial class PickingListPageSaveTracking : ContentPage, Syvatec.Forms.ViewModels.IPageHasViewModel, Syvatec.Forms.Services.ICanCancelClosePage, Syvatec.Forms.ViewModels.IFABPage
    {
        private sealed partial class dl
        {
            /// <summary>
            /// Reads noimage. A null item gives (false, false), so a caller must check the second
            /// value to tell a real false from a missing item.
            /// </summary>
            private static (bool, bool) bbc(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                // i is the same reference as e, so the null test on e guards the later read
                // through i.
                var i = e;
                if (e != null)
                {
                    {
                        return (i.noimage, true);
                    }
                }
                return default((bool, bool));
            }
            /// <summary>
            /// Returns the item unchanged as object, null included; it touches no property and so
            /// cannot throw.
            /// </summary>
            private static object bbd(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            /// <summary>
            /// Same read as bbc: (noimage, true) for a real item, (false, false) for null.
            /// </summary>
            private static (bool, bool) bbe(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        return (i.noimage, true);
                    }
                }
                return default((bool, bool));
            }
            /// <summary>
            /// Returns the item itself as object, passing null through unchanged.
            /// </summary>
            private static object bbf(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            /// <summary>
            /// Returns the ImageSource with true. A null item gives (null, false), and a real item
            /// whose image is unset gives (null, true), so only the flag shows which case occurred.
            /// </summary>
            private static (Xamarin.Forms.ImageSource, bool) bbg(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        return (i.image, true);
                    }
                }
                return default((Xamarin.Forms.ImageSource, bool));
            }
            /// <summary>
            /// Passes the item through as object with no access, so null is returned as null.
            /// </summary>
            private static object bbh(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            /// <summary>
            /// Returns overline with true; a null item gives (null, false), and a null overline on
            /// a real item gives (null, true).
            /// </summary>
            private static (string, bool) bbi(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        return (i.overline, true);
                    }
                }
                return default((string, bool));
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bbj(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            /// <summary>
            /// Returns title with true, or (null, false) when the item is null.
            /// </summary>
            private static (string, bool) bbk(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        return (i.title, true);
                    }
                }
                return default((string, bool));
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bbl(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            /// <summary>
            /// Returns rotation as a double. A null item gives (0, false), which differs from a
            /// real rotation of 0 only in its flag.
            /// </summary>
            private static (double, bool) bbm(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        return (i.rotation, true);
                    }
                }
                return default((double, bool));
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bbn(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            /// <summary>
            /// Returns subtitle with true, or (null, false) for a null item.
            /// </summary>
            private static (string, bool) bbo(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        return (i.subtitle, true);
                    }
                }
                return default((string, bool));
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bbp(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            /// <summary>
            /// Returns size_isvisible with true; a null item gives (false, false), so the result
            /// reads as hidden unless the flag is checked.
            /// </summary>
            private static (bool, bool) bbq(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        return (i.size_isvisible, true);
                    }
                }
                return default((bool, bool));
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bbr(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            /// <summary>
            /// Returns size with true, or (null, false) for a null item; bbt is the write side of
            /// the same property.
            /// </summary>
            private static (string, bool) bbs(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        return (i.size, true);
                    }
                }
                return default((string, bool));
            }
            /// <summary>
            /// Stores f in size only when the item exists. With a null item the value is dropped
            /// with no exception and no signal to the caller.
            /// </summary>
            private static void bbt(global::LantaVel.Forms.Models.jsonPickinglistdetail e, string f)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        i.size = f;
                    }
                }
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bbu(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            /// <summary>
            /// Returns isauxproduct with true, or (false, false) for a null item.
            /// </summary>
            private static (bool, bool) bbv(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        return (i.isauxproduct, true);
                    }
                }
                return default((bool, bool));
            }
            /// <summary>
            /// Writes f to isauxproduct; a null item makes this a no-op.
            /// </summary>
            private static void bbw(global::LantaVel.Forms.Models.jsonPickinglistdetail e, bool f)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        i.isauxproduct = f;
                    }
                }
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bbx(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            /// <summary>
            /// Returns meta with true, or (null, false) for a null item.
            /// </summary>
            private static (string, bool) bby(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        return (i.meta, true);
                    }
                }
                return default((string, bool));
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bbz(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            /// <summary>
            /// Returns meta2 with true, or (null, false) for a null item.
            /// </summary>
            private static (string, bool) bca(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        return (i.meta2, true);
                    }
                }
                return default((string, bool));
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bcb(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            /// <summary>
            /// Same read as bbv: isauxproduct with true, or (false, false) for a null item.
            /// </summary>
            private static (bool, bool) bcc(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        return (i.isauxproduct, true);
                    }
                }
                return default((bool, bool));
            }
            /// <summary>
            /// Same write as bbw: sets isauxproduct only when the item exists.
            /// </summary>
            private static void bcd(global::LantaVel.Forms.Models.jsonPickinglistdetail e, bool f)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        i.isauxproduct = f;
                    }
                }
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bce(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            /// <summary>
            /// Same read as bby: meta with true, or (null, false) for a null item.
            /// </summary>
            private static (string, bool) bcf(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        return (i.meta, true);
                    }
                }
                return default((string, bool));
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bcg(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            /// <summary>
            /// Returns showdetails with true, or (false, false) for a null item.
            /// </summary>
            private static (bool, bool) bch(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                var i = e;
                if (e != null)
                {
                    {
                        return (i.showdetails, true);
                    }
                }
                return default((bool, bool));
            }
            /// <summary>
            /// Writes f to showdetails; a null item silently ignores the value.
            /// </summary>
            private static void bci(global::LantaVel.Forms.Models.jsonPickinglistdetail e, bool f)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        i.showdetails = f;
                    }
                }
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bcj(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {

                return e;
            }
            /// <summary>
            /// Same read as bch: showdetails with true, or (false, false) for a null item.
            /// </summary>
            private static (bool, bool) bck(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                var i = e;
                if (e != null)
                {
                    {
                        return (i.showdetails, true);
                    }
                }
                return default((bool, bool));
            }
            /// <summary>
            /// Same write as bci, with the same null-item no-op.
            /// </summary>
            private static void bcl(global::LantaVel.Forms.Models.jsonPickinglistdetail e, bool f)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        i.showdetails = f;
                    }
                }
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bcm(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {

                return e;
            }
            /// <summary>
            /// Returns productcode with true, or (null, false) for a null item.
            /// </summary>
            private static (string, bool) bcn(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        return (i.productcode, true);
                    }
                }
                return default((string, bool));
            }
            /// <summary>
            /// Writes f to productcode only when the item exists; with a null item it returns
            /// without effect.
            /// </summary>
            private static void bco(global::LantaVel.Forms.Models.jsonPickinglistdetail e, string f)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        i.productcode = f;
                    }
                }
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bcp(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            /// <summary>
            /// Returns supplierproductcode_isvisible with true, or (false, false) for a null item.
            /// </summary>
            private static (bool, bool) bcq(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        return (i.supplierproductcode_isvisible, true);
                    }
                }
                return default((bool, bool));
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bcr(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            /// <summary>
            /// Returns supplierproductcode with true, or (null, false) for a null item.
            /// </summary>
            private static (string, bool) bcs(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        return (i.supplierproductcode, true);
                    }
                }
                return default((string, bool));
            }
            /// <summary>
            /// Writes f to supplierproductcode; a null item makes it a no-op.
            /// </summary>
            private static void bct(global::LantaVel.Forms.Models.jsonPickinglistdetail e, string f)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        i.supplierproductcode = f;
                    }
                }
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bcu(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            /// <summary>
            /// Reads price.text through two guards, reusing i typed as object for each level. A
            /// null item gives (null, false), and a real item with no price also gives (null,
            /// false). Only when both exist does it return (text, true), and text itself may still
            /// be null.
            /// </summary>
            private static (string, bool) bcv(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                object i;
                i = e;
                if (e != null)
                {
                    {
                        // i now holds the price instead of the item; the cast is needed because i
                        // is declared as object.
                        i = ((global::LantaVel.Forms.Models.jsonPickinglistdetail)i).price;
                        // Second guard: without it a missing price would throw when text is read.
                        if (i != null)
                        {
                            {
                                // Casts i back to jsonPrice to read text.
                                return (((global::LantaVel.Forms.Models.jsonPrice)i).text, true);
                            }
                        }                        
                    }
                }
                // Reached when either the item or its price is null.
                return default((string, bool));
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bcw(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }

            /// <summary>
            /// Returns the item's price rather than the item, so the result is null when no price
            /// is set. It reads e.price with no null test, so it needs a non-null item; it is the
            /// only method here that dereferences the item unguarded.
            /// </summary>
            private static object bcx(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
              
                return e.price;
            }
            /// <summary>
            /// Returns barcode with true, or (null, false) for a null item.
            /// </summary>
            private static (string, bool) bcy(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        return (i.barcode, true);
                    }
                }
                return default((string, bool));
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bcz(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            /// <summary>
            /// Returns the extrainfo_Items array reference with true. A null item gives (null,
            /// false), while an empty array on a real item still gives true.
            /// </summary>
            private static (global::LantaVel.Forms.Models.jsonExtrainfo[], bool) bda(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        return (i.extrainfo_Items, true);
                    }
                }
                return default((global::LantaVel.Forms.Models.jsonExtrainfo[], bool));
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bdb(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            /// <summary>
            /// Returns extrainfo_HasItems with true, or (false, false) for a null item.
            /// </summary>
            private static (bool, bool) bdc(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        return (i.extrainfo_HasItems, true);
                    }
                }
                return default((bool, bool));
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bdd(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            /// <summary>
            /// Returns extrainfo_Height with true; a null item gives (0, false), which matches a
            /// real height of 0 except for the flag.
            /// </summary>
            private static (double, bool) bde(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                var i = e;
                if (e != null)
                {
                    {
                        return (i.extrainfo_Height, true);
                    }
                }
                return default((double, bool));
            }
            /// <summary>
            /// Item returned as object, unchanged.
            /// </summary>
            private static object bdf(global::LantaVel.Forms.Models.jsonPickinglistdetail e)
            {
                
                return e;
            }
            internal sealed partial class dm
            {
                /// <summary>
                /// Empty constructor: parentValues and root stay null until whoever creates the
                /// object assigns them.
                /// </summary>
                public dm() {
                }
                /// <summary>
                /// An array of objects; nothing inside dm sets or reads it.
                /// </summary>
                internal object[] parentValues;
                /// <summary>
                /// A reference back to the owning page; like parentValues, it is only stored here.
                /// </summary>
                internal PickingListPageSaveTracking root;
            }
        }
    }
}
