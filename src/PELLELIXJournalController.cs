/*
 * Calls DNN journal operations by reflection. Each static method takes a method name from
 * ProtectedStrings and uses ExtensionMethods.HasMethod to check whether the internal journal
 * controller, resolved through ServiceLocator, has that method; if so it invokes it there, and
 * otherwise it tries the public journal controller the same way. Arguments are packed into an
 * object array in the order the target method takes them. If neither controller has the method,
 * nothing is invoked: the void methods do nothing, and GetComment returns an empty CommentInfo.
 * Because the binding happens at run time, the same code runs whichever controller exposes the
 * member.
 */
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Services.Journal;
using DotNetNuke.Services.Journal.Internal;
using DotNetNuke.Services.Localization;
using LanraVex.Modules.LanraVexGallery.CarouselGallery.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using System.Web;
using LanraVex.Core;


namespace LanraVex.Modules.LanraVexGallery
{
    public class PELLELIXJournalController
    {

        /// <summary>
        /// The internal controller is preferred, and the public one is tried only when the internal
        /// one lacks the method, so at most one save happens per call.
        /// </summary>
        public static void SaveComment(CommentInfo ci)
        {
            if (ExtensionMethods.HasMethod(DotNetNuke.Framework.ServiceLocator<DotNetNuke.Services.Journal.Internal.IInternalJournalController, DotNetNuke.Services.Journal.Internal.InternalJournalController>.Instance, ProtectedStrings.Get(396186)))
            {
                // The method is looked up by name only, and the instance is fetched from
                // ServiceLocator again for the invoke; the CommentInfo is passed as the single
                // argument.
                MethodInfo info = DotNetNuke.Framework.ServiceLocator<IInternalJournalController, InternalJournalController>.Instance.GetType().GetMethod(ProtectedStrings.Get(396186));
                object[] param = new object[] { ci };
                info.Invoke(DotNetNuke.Framework.ServiceLocator<IInternalJournalController, InternalJournalController>.Instance, param);
            }
            else if (ExtensionMethods.HasMethod(DotNetNuke.Framework.ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance, ProtectedStrings.Get(396186)))
            {
                MethodInfo info = DotNetNuke.Framework.ServiceLocator<IJournalController, JournalController>.Instance.GetType().GetMethod(ProtectedStrings.Get(396186));
                object[] param = new object[] { ci };
                info.Invoke(DotNetNuke.Framework.ServiceLocator<IJournalController, JournalController>.Instance, param);
            }

        }

        public static CommentInfo GetComment(int commentId)
        {
            // Starts with a new CommentInfo so that a non-null object is returned when neither
            // controller exposes the lookup. A found method's result replaces it, even when that
            // result is null.
            CommentInfo ci = new CommentInfo();
            if (ExtensionMethods.HasMethod(DotNetNuke.Framework.ServiceLocator<DotNetNuke.Services.Journal.Internal.IInternalJournalController, DotNetNuke.Services.Journal.Internal.InternalJournalController>.Instance, ProtectedStrings.Get(396212)))
            {
                MethodInfo info = DotNetNuke.Framework.ServiceLocator<IInternalJournalController, InternalJournalController>.Instance.GetType().GetMethod(ProtectedStrings.Get(396212));
                object[] param = new object[] { commentId };
                // The invoke result is cast to CommentInfo, so a different return type would throw
                // InvalidCastException here.
                ci =  (CommentInfo)info.Invoke(DotNetNuke.Framework.ServiceLocator<IInternalJournalController, InternalJournalController>.Instance, param);
            }
            else if(ExtensionMethods.HasMethod(DotNetNuke.Framework.ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance, ProtectedStrings.Get(396212)))
            {
                MethodInfo info = DotNetNuke.Framework.ServiceLocator<IJournalController, JournalController>.Instance.GetType().GetMethod(ProtectedStrings.Get(396212));
                object[] param = new object[] { commentId };
                ci = (CommentInfo)info.Invoke(DotNetNuke.Framework.ServiceLocator<IJournalController, JournalController>.Instance, param);
            }

            return ci;
        }


        /// <summary>
        /// journalId, userID and displayName are passed by position, in this order, to whichever
        /// controller has the method.
        /// </summary>
        public static void LikeJournalItem(int journalId, int userID, string displayName)
        {
            if (ExtensionMethods.HasMethod(DotNetNuke.Framework.ServiceLocator<DotNetNuke.Services.Journal.Internal.IInternalJournalController, DotNetNuke.Services.Journal.Internal.InternalJournalController>.Instance, ProtectedStrings.Get(396236)))
            {
                MethodInfo info = DotNetNuke.Framework.ServiceLocator<IInternalJournalController, InternalJournalController>.Instance.GetType().GetMethod(ProtectedStrings.Get(396236));
                object[] param = new object[] { journalId, userID, displayName };
                info.Invoke(DotNetNuke.Framework.ServiceLocator<IInternalJournalController, InternalJournalController>.Instance, param);
            }
            else if (ExtensionMethods.HasMethod(DotNetNuke.Framework.ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance, ProtectedStrings.Get(396236)))
            {
                MethodInfo info = DotNetNuke.Framework.ServiceLocator<IJournalController, JournalController>.Instance.GetType().GetMethod(ProtectedStrings.Get(396236));
                object[] param = new object[] { journalId, userID, displayName };
                info.Invoke(DotNetNuke.Framework.ServiceLocator<IJournalController, JournalController>.Instance, param);
            } 
        }


        /// <summary>
        /// Deletion uses the same fallback, passing journalId and then commentId, and takes no
        /// action if neither controller has the method.
        /// </summary>
        public static void DeleteComment(int journalId, int commentId)
        {
            if (ExtensionMethods.HasMethod(DotNetNuke.Framework.ServiceLocator<DotNetNuke.Services.Journal.Internal.IInternalJournalController, DotNetNuke.Services.Journal.Internal.InternalJournalController>.Instance, ProtectedStrings.Get(396270)))
            {
                MethodInfo info = DotNetNuke.Framework.ServiceLocator<IInternalJournalController, InternalJournalController>.Instance.GetType().GetMethod(ProtectedStrings.Get(396270));
                object[] param = new object[] { journalId, commentId };
                info.Invoke(DotNetNuke.Framework.ServiceLocator<IInternalJournalController, InternalJournalController>.Instance, param);
            }
            else if (ExtensionMethods.HasMethod(DotNetNuke.Framework.ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance, ProtectedStrings.Get(396270)))
            {
                MethodInfo info = DotNetNuke.Framework.ServiceLocator<IJournalController, JournalController>.Instance.GetType().GetMethod(ProtectedStrings.Get(396270));
                object[] param = new object[] { journalId, commentId };
                info.Invoke(DotNetNuke.Framework.ServiceLocator<IJournalController, JournalController>.Instance, param);
            }
        }
    }

}
