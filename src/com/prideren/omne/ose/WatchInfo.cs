/*
 * Holds one client watch inside a stream engine: the request keys and field subscriptions it
 * covers, the client callback and context, the flags that gate delivery, and counters. The first
 * constructor builds a watch from request info plus key values and stores one key entry. The
 * second builds a subscription-only watch that stores one field entry and is always of the updates
 * type. The expand and contract methods later add or remove entries in those two lists, and the
 * build methods write each entry into an OMNM carrying the update or cancel request name in field
 * 0. Incoming data reaches the client through the notify methods, which lock the instance, skip
 * the callback while the watch is deleted or disabled, and swallow callback exceptions; a polled
 * watch buffers updates until notifyPolled delivers them.
 */
using System;
using System.Collections;
using System.Text;
using com.prideren.omne.om;
using com.prideren.omne.cache;

namespace com.prideren.omne.ose
{
    /// <summary>
    /// A watch is keyed by two parallel lists of OMField arrays: request key entries in
    /// PRO_oKeysList and subscription field entries in PRO_oFldsList. Either list may be null, and
    /// dump, the build methods and the accessors check for that before walking them.
    /// </summary>
    public class WatchInfo : OMPrimal
    {
        /*************************************
		 *
		 *   Constant Declarations
		 *
		 *************************************/

        //watch types
        public const int WATCH_IMAGE = 1;
        /// <summary>
        /// The three type values are 1, 2 and 3, and 3 equals 1 OR 2 bitwise. The first constructor
        /// rejects any other value; the second always sets WATCH_UPDATES.
        /// </summary>
        public const int WATCH_UPDATES = 2;
        public const int WATCH_IMAGE_AND_UPDATES = 3;

        /**************************************
		 * 
		 *	Protected Class Members
		 *
		 **************************************/

        //components
        protected internal OmneStreamEngine PRO_oEngine = null;	//stream engine in which watch is contained
        /// <summary>
        /// Created only by setMux and dropped by clearMux. While it is non-null, notifyAsync folds
        /// polled updates into it instead of into PRO_oCurNm, and notifyPolled delivers its changed
        /// list item by item.
        /// </summary>
        protected internal OmneCache PRO_oCache = null;	//per key message cache
        protected internal RqInfo PRO_oRqInfo = null;	//pointer to rq info
        /// <summary>
        /// Each element is an OMField array: the request key fields in RqInfo.getKeys order,
        /// followed by any selector fields. Index 0 is the entry stored by the first constructor;
        /// it is null for a subscription-only watch until expandKeys creates it.
        /// </summary>
        protected internal IList PRO_oKeysList = null;	//list of keys (rq)
        /// <summary>
        /// Each element is an OMField array of subscription fields. Entries with empty data are
        /// stored as id-only fields. It stays null for a watch built from request info until
        /// expandSub creates it.
        /// </summary>
        protected internal IList PRO_oFldsList = null;	//list of subscriptions (watches)
        protected internal WatchCb PRO_oNotify = null;	//client callback function
        protected internal object PRO_oContext = null;	//client context
        /// <summary>
        /// Read by expandImage and contractImage, which accept only the two image types, and by
        /// dump to print the type name.
        /// </summary>
        protected internal int PRO_iType = 0;		//type of watch, Image, Updates, Image and Updates
        /// <summary>
        /// Never assigned in this class. expandImage and contractImage throw while it is null, and
        /// dump prints it only when asked and when it is set.
        /// </summary>
        protected internal OMRequest PRO_oRequest = null;	//OMRequest in the stream engine
        /// <summary>
        /// Starts at OmneStreamEngine.INITIAL_SEQ_NUM. notifyAsync drops an update whose sequence
        /// number equals this value and otherwise overwrites it with the new number.
        /// </summary>
        protected internal long PRO_lLastProcSeqNum = 0L;	//last proc seq num

        //flags
        protected internal bool PRO_bTimeOut = false;		//is timeout enabled?
        /// <summary>
        /// Read only by notifyFlashOff, which fires the flash-off callback only while this is true.
        /// notifyFlashOn fires regardless of it.
        /// </summary>
        protected internal bool PRO_bNotifyFlash = false;	//notify of flash?
        /// <summary>
        /// Set true at the end of notifyFlashOn and false at the start of notifyFlashOff, whether
        /// or not a callback fired.
        /// </summary>
        protected internal bool PRO_bFlashState = false;	//tick/flash state
        /// <summary>
        /// Only read here, by isTacit and dump. No method in this class sets it.
        /// </summary>
        protected internal bool PRO_bTacit = false; //tacit indicator
        protected internal long PRO_lLastMsg = 0L;		//time of last message
        protected internal long PRO_lFlashInterval = 0L;	//interval for flash
        /// <summary>
        /// Toggled by change() on every notifyFlashOn call, even while the watch is disabled or
        /// deleted.
        /// </summary>
        protected internal Flasher PRO_oFlasher = null;		//flasher object
        /// <summary>
        /// Checked together with PRO_bDeleted by every notify method. While it is false, images and
        /// updates only raise PRO_lIgnored, and flash and timeout events raise nothing.
        /// </summary>
        protected internal bool PRO_bEnabled = false;		//watch status
        protected internal bool PRO_bActivated = false;		//watch activation
        /// <summary>
        /// While true, every notify method skips the client callback, as it does for a disabled
        /// watch.
        /// </summary>
        protected internal bool PRO_bDeleted = false;		//true if watch is in the process of being deleted

        //updates/cancels
        protected internal String PRO_sUpdateRq = null;		//updates request name
        /// <summary>
        /// Both names are written into field 0 of each OMNM the build methods produce: the update
        /// name in requests and the cancel name in cancels. Both constructors reject null for
        /// either.
        /// </summary>
        protected internal String PRO_sUpdateCancelRq = null;	//update cancels request name

        /// <summary>
        /// Filled by the first constructor as a copy of the caller's key values, so later changes
        /// to the caller's array do not reach it. The parameterless buildImageRq pairs it by
        /// position with RqInfo.getKeys.
        /// </summary>
        protected internal String[] PRO_asKeys = null;	//values of rq keys

        //filters
        protected internal int PRO_iFilters = 0;		//count of filters

        //per-watch cache/polled
        protected internal bool PRO_bPolled = false;		//polling
        /// <summary>
        /// Non-null only between setPolled and setAsync, and replaced with a fresh OMNM after each
        /// notifyPolled delivery. notifyAsync merges into it only when no cache is set.
        /// </summary>
        protected internal OMNM PRO_oCurNm = null;		//merged update
        protected internal long PRO_lUpdates = 0L;		//updates counter
        protected internal long PRO_lImages = 0L;		//images counter
        protected internal long PRO_lMergedUpdates = 0L;	//merged updates counter
        /// <summary>
        /// Counts the updates merged since the last poll delivery. notifyPolled does nothing while
        /// it is zero, and setPolled, setAsync, notifyPolled and resetMeters set it back to zero.
        /// </summary>
        protected internal long PRO_lCurMerged = 0L;		//currently merged updates
        /// <summary>
        /// Raised once per client callback. notifyAsync raises it even when the callback throws.
        /// notifyImage and the other notify methods raise it only when the callback returns
        /// normally.
        /// </summary>
        protected internal long PRO_lCallbackFired = 0L;	//callback counter
        /// <summary>
        /// Raised by notifyImage and notifyAsync when the watch is deleted or disabled. Duplicate
        /// updates dropped by sequence number are not counted here.
        /// </summary>
        protected internal long PRO_lIgnored = 0L;		//ignored conditions

        //object for internal use
        protected internal int PRO_iFindMark = 0;		//stream engine sets this to mark it in a list

        /**************************************
		 * 
		 *	Ctors
		 *
		 **************************************/

        //create a watchinfo object
        protected internal WatchInfo(OmneStreamEngine oEngine,
                 RqInfo oRqInfo,
                 String[] asKeys,
                 int iType,
                 WatchCb oNotify,
                 String sUpdateRq,
                 String sUpdateCancelRq,
                 Object oContext,
                 bool bTimeOut,
                 bool bNotifyFlash,
                 long lFlashInterval,
                 bool bEnabled,
                 bool bActivated)
        {

            // Validates the arguments first, so a rejected call leaves no half-built state. It
            // then copies the key values and stores one key entry: the request's key ids paired
            // with these values, followed by the request's selectors.
            OMField[] aoFlds;
            OMField[] oPair;
            // The context is the only reference argument allowed to be null; the engine is not
            // checked here.
            if (oRqInfo == null || asKeys == null || oNotify == null || sUpdateRq == null || sUpdateCancelRq == null)
            {
                throw OMErrors.OMcreate(11, this, "WatchInfo");
            }
            int[] aiKeys = null;
            // Each key value must be non-null and non-empty. An empty array passes, and the watch
            // then gets a key entry that holds only selectors.
            for (int i = 0; i < asKeys.Length; i++)
            {
                if (asKeys[i] == null || asKeys[i].Length == 0)
                {
                    throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "WatchInfo");
                }
            }
            if (iType != WATCH_IMAGE && iType != WATCH_UPDATES && iType != WATCH_IMAGE_AND_UPDATES)
            {
                throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "WatchInfo");
            }

            PRO_asKeys = new string[asKeys.Length];
            //get a copy of the request keys
            for (int i = 0; i < asKeys.Length; i++)
            {
                PRO_asKeys[i] = asKeys[i];
            }


            //create the keys
            //we need the ids and we need the data
            aoFlds = oRqInfo.getSelectors();
            // The pairing loop indexes asKeys by the positions of aiKeys, so asKeys must have at
            // least as many entries as getKeys returns. Extra values are copied into PRO_asKeys
            // but are not placed in the entry.
            aiKeys = oRqInfo.getKeys();
            // The entry holds all key fields followed by all selectors. For example, 2 keys and 3
            // selectors give an array of 5, with the selectors at indexes 2 to 4.
            int sizePair;
            if (aoFlds == null)
            {
                sizePair = aiKeys.Length;
            }
            else
            {
                sizePair = aiKeys.Length + aoFlds.Length;
            }
            PRO_oKeysList = new ArrayList(1);
            oPair = new OMField[sizePair];
            for (int i = 0; i < aiKeys.Length; i++)
            {
                oPair[i] = new OMField(aiKeys[i], asKeys[i]);
            }
            if (aoFlds != null)
            {
                for (int i = 0; i < aoFlds.Length; i++)
                {
                    int iId;
                    String sData;
                    iId = aoFlds[i].OMgetFieldId();
                    sData = aoFlds[i].OMgetDataString();
                    // A selector with empty data becomes an id-only field. Later, dump prints it
                    // as "id 0" and the build methods encode it under field 32762.
                    if (sData.Length == 0)
                    {
                        oPair[aiKeys.Length + i] = new OMField(iId);
                    }
                    else
                    {
                        oPair[aiKeys.Length + i] = new OMField(iId, sData);
                    }
                }
            }
            // The keys list starts with exactly this one entry at index 0, which getKeys()
            // returns.
            PRO_oKeysList.Add(oPair);

            PRO_oEngine = oEngine;
            PRO_oFlasher = new Flasher();
            PRO_oRqInfo = oRqInfo;
            PRO_oNotify = oNotify;
            PRO_oContext = oContext;
            PRO_iType = iType;
            PRO_bTimeOut = bTimeOut;
            PRO_bNotifyFlash = bNotifyFlash;
            PRO_lFlashInterval = lFlashInterval;
            PRO_bFlashState = false;
            PRO_bEnabled = bEnabled;
            PRO_bActivated = bActivated;
            PRO_sUpdateRq = sUpdateRq;
            PRO_sUpdateCancelRq = sUpdateCancelRq;
            // Sets the starting point for notifyAsync's duplicate check. An incoming sequence
            // number equal to INITIAL_SEQ_NUM would be dropped as a duplicate.
            PRO_lLastProcSeqNum = OmneStreamEngine.INITIAL_SEQ_NUM;
        }

        //create subscription only
        protected internal WatchInfo(OmneStreamEngine oEngine,
                 int[] aiFlds,
                 String[] asData,
                 WatchCb oNotify,
                 String sUpdateRq,
                 String sUpdateCancelRq,
                 Object oContext,
                 bool bNotifyFlash,
                 long lFlashInterval,
                 bool bEnabled,
                 bool bActivated)
        {
            // Builds a watch with no request info and one field entry made from aiFlds and asData
            // paired by index. It is always an updates watch with timeout off, so the image
            // methods and the parameterless buildImageRq do not apply to it.
            OMField[] oPair;
            if (aiFlds == null || asData == null || oNotify == null || sUpdateRq == null || sUpdateCancelRq == null)
            {
                throw OMErrors.OMcreate(11, this, "WatchInfo");
            }
            // The two arrays are paired by index, so a length mismatch is rejected before anything
            // is stored.
            if (aiFlds.Length != asData.Length)
            {
                throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "WatchInfo");
            }
            // Each field id must lie in 0 to RqInfo.MAX_FIELDS inclusive, outside the range
            // MNM_RSVD_MIN to MNM_RSVD_MAX, and not appear in RqInfo.PRO_aiRsvd. expandSub and
            // contractSub repeat the same three checks.
            for (int i = 0; i < aiFlds.Length; i++)
            {
                if (aiFlds[i] < 0 || aiFlds[i] > RqInfo.MAX_FIELDS)
                {
                    throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "WatchInfo");
                }
                if (aiFlds[i] >= RqInfo.MNM_RSVD_MIN && aiFlds[i] <= RqInfo.MNM_RSVD_MAX)
                {
                    throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "WatchInfo");
                }
                for (int j = 0; j < RqInfo.PRO_aiRsvd.Length; j++)
                {
                    if (aiFlds[i] == RqInfo.PRO_aiRsvd[j])
                    {
                        throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "WatchInfo");
                    }
                }
            }

            PRO_oFldsList = new ArrayList(1);
            oPair = new OMField[aiFlds.Length];
            for (int i = 0; i < asData.Length; i++)
            {
                // Here a null data value, rather than an empty one, selects the id-only OMField
                // constructor. An empty string is kept as a field with empty data.
                if (asData[i] != null)
                {
                    oPair[i] = new OMField(aiFlds[i], asData[i]);
                }
                else
                {
                    oPair[i] = new OMField(aiFlds[i]);
                }
            }
            PRO_oFldsList.Add(oPair);

            PRO_oEngine = oEngine;
            PRO_oFlasher = new Flasher();
            // With null request info, expandImage and contractImage throw, and the parameterless
            // buildImageRq cannot run for this watch.
            PRO_oRqInfo = null;
            PRO_oNotify = oNotify;
            PRO_oContext = oContext;
            PRO_iType = WATCH_UPDATES;
            PRO_bTimeOut = false;
            PRO_bNotifyFlash = bNotifyFlash;
            PRO_lFlashInterval = lFlashInterval;
            PRO_bFlashState = false;
            PRO_bEnabled = bEnabled;
            PRO_bActivated = bActivated;
            PRO_sUpdateRq = sUpdateRq;
            PRO_sUpdateCancelRq = sUpdateCancelRq;
            PRO_lLastProcSeqNum = OmneStreamEngine.INITIAL_SEQ_NUM;
        }

        /**************************************
		 * 
		 *	Public Accessors
		 *
		 **************************************/

        //get the watch type
        public virtual int getType()
        {
            return PRO_iType;
        }

        public virtual OMField[] getKeys()
        {
            // Returns the first key entry, or null when the list is absent or empty.
            return getKeys(0);
        }

        public bool isPolled()
        {
            return PRO_bPolled;
        }

        //get the n-th key at the specified index
        public virtual OMField[] getKeys(int iIndex)
        {
            // Returns the stored array itself, not a copy, so changes the caller makes to it alter
            // the watch's entry. An index at or past Count gives null.
            if (PRO_oKeysList != null)
            {
                if (PRO_oKeysList.Count >= (iIndex + 1))
                {
                    return (OMField[])PRO_oKeysList[iIndex];
                }
                return null;
            }
            return null;
        }

        public virtual OMField[] getSubscriptions()
        {
            return getSubscriptions(0);
        }

        //get the n-th subscription list at the specified index
        public virtual OMField[] getSubscriptions(int iIndex)
        {
            // Same lookup as getKeys(int), applied to the subscription list; the stored array is
            // returned directly.
            if (PRO_oFldsList != null)
            {
                if (PRO_oFldsList.Count >= (iIndex + 1))
                {
                    return (OMField[])PRO_oFldsList[iIndex];
                }
                return null;
            }
            return null;
        }



        //get the context
        public virtual Object getContext()
        {
            return PRO_oContext;
        }

        //get the request object for the request
        public virtual OMRequest getRqObj()
        {
            return PRO_oRequest;
        }

        //get the request info object for the request
        public virtual RqInfo getRqInfo()
        {
            return PRO_oRqInfo;
        }

        //get the number of updates
        public virtual long getUpdatesCount()
        {
            return PRO_lUpdates;
        }

        //get the number of image messages
        public virtual long getImagesCount()
        {
            return PRO_lImages;
        }

        //get the number of ignored messages
        public virtual long getIgnoredCount()
        {
            return PRO_lIgnored;
        }

        //get the number of merged updates
        public virtual long getMergedCount()
        {
            return PRO_lMergedUpdates;
        }

        //get the count of currently merged updates
        public virtual long getCurMerged()
        {
            return PRO_lCurMerged;
        }

        //set the flash interval
        public virtual void setFlashInterval(long lFlashInterval)
        {
            // Rejects zero and negative intervals. The constructors store their interval argument
            // without this check.
            if (lFlashInterval <= 0)
            {
                throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "setFlashInterval");
            }
            PRO_lFlashInterval = lFlashInterval;
        }

        //get the flash interval
        public virtual long getFlashInterval()
        {
            return PRO_lFlashInterval;
        }

        //is flash enabled
        public virtual bool isFlashEnabled()
        {
            return PRO_bNotifyFlash;
        }

        //enable flash notification
        public virtual void enableFlash()
        {
            PRO_bNotifyFlash = true;
        }

        //disable flash notification
        public virtual void disableFlash()
        {
            PRO_bNotifyFlash = false;
        }

        //is the watch enabled
        public virtual bool isEnabled()
        {
            return PRO_bEnabled;
        }

        //is the watch activated
        public virtual bool isActivated()
        {
            return PRO_bActivated;
        }

        //is the watch tacitly disabled
        public virtual bool isTacit()
        {
            return PRO_bTacit;
        }

        //enable the watch
        public virtual void enable()
        {
            // Takes effect on the next notify call, since each one reads the flag inside its lock.
            // The setter itself does not lock.
            PRO_bEnabled = true;
        }

        //disable the watch
        public virtual void disable()
        {
            PRO_bEnabled = false;
        }

        //attach a filter
        public virtual void attachFilter(FilterInfo oFilter)
        {
            // Calls the filter's attach before counting it, so an exception from attach leaves the
            // count unchanged. dump uses the count only to decide whether to list filter keys.
            if (oFilter == null)
            {
                throw OMErrors.OMcreate(11, this, "WatchInfo");
            }
            oFilter.attach(this);
            PRO_iFilters++;
        }

        /// <summary>
        /// Mirrors attachFilter: calls the filter's detach, then lowers the attached-filter count
        /// by one.
        /// </summary>
        public virtual void detachFilter(FilterInfo oFilter)
        {
            if (oFilter == null)
            {
                throw OMErrors.OMcreate(11, this, "WatchInfo");
            }
            oFilter.detach(this);
            PRO_iFilters--;
        }

        //reset all meters
        public virtual void resetMeters()
        {
            // Zeroing PRO_lCurMerged also means notifyPolled skips delivery until another update
            // is merged, even if data is already held in PRO_oCurNm or the cache.
            PRO_lUpdates = 0L;
            PRO_lImages = 0L;
            PRO_lMergedUpdates = 0L;
            PRO_lCurMerged = 0L;
            PRO_lCallbackFired = 0L;
            PRO_lIgnored = 0L;
        }

        //dump the watch
        public virtual void dump(bool bShowRq)
        {
            // Builds the whole report first, then writes it to standard output in a single call.
            StringBuilder oBuffer = new StringBuilder();
            dump(oBuffer, bShowRq);
            System.Console.Out.WriteLine(oBuffer.ToString());
        }

        /// <summary>
        /// Appends a fixed-width, label-aligned text report. Each field is printed as "id 1 data"
        /// when it carries data and as "id 0" when it is id-only, and each key or field entry goes
        /// on its own line.
        /// </summary>
        public virtual void dump(StringBuilder oBuffer, bool bShowRq)
        {

            int j, k, l;
            FilterInfo oFilter;
            OMField[] aoFlds;
            String sType;
            int i = 0;
            switch (getType())
            {
                case WATCH_IMAGE:
                    sType = "image";
                    break;
                case WATCH_UPDATES:
                    sType = "updates";
                    break;
                case WATCH_IMAGE_AND_UPDATES:
                    sType = "image and updates";
                    break;
                default:
                    sType = "unknown";
                    break;
            }
            oBuffer.Append("      Watch Type : " + sType + "\n");
            // Key entries and subscription entries both appear under this one label. The counter i
            // keeps only the first printed line directly after the label and indents every later
            // line to the same column.
            oBuffer.Append("            Keys : ");
            if (PRO_oKeysList != null)
            {
                for (j = 0; j < PRO_oKeysList.Count; j++)
                {
                    aoFlds = (OMField[])PRO_oKeysList[j];
                    if (i != 0)
                    {
                        oBuffer.Append("                   ");
                    }
                    for (k = 0; k < aoFlds.Length; k++)
                    {
                        if (aoFlds[k].OMgetDataString().Length != 0)
                        {
                            oBuffer.Append(aoFlds[k].OMgetFieldId() + " 1 " + aoFlds[k].OMgetDataString() + " ");
                        }
                        else
                        {
                            oBuffer.Append(aoFlds[k].OMgetFieldId() + " 0 ");
                        }
                    }
                    i++;
                    oBuffer.Append("\n");
                }
            }
            if (PRO_oFldsList != null)
            {
                for (j = 0; j < PRO_oFldsList.Count; j++)
                {
                    aoFlds = (OMField[])PRO_oFldsList[j];
                    if (i != 0)
                    {
                        oBuffer.Append("                   ");
                    }
                    for (k = 0; k < aoFlds.Length; k++)
                    {
                        if (aoFlds[k].OMgetDataString().Length != 0)
                        {
                            oBuffer.Append(aoFlds[k].OMgetFieldId() + " 1 " + aoFlds[k].OMgetDataString() + " ");
                        }
                        else
                        {
                            oBuffer.Append(aoFlds[k].OMgetFieldId() + " 0 ");
                        }
                    }
                    i++;
                    oBuffer.Append("\n");
                }
            }
            // When neither list has an entry, this newline ends the otherwise empty Keys line.
            if (i == 0)
            {
                oBuffer.Append("\n");
            }
            // Walks the engine's whole filter list and prints the key entries of each filter that
            // reports itself attached to this watch. The counter i restarts for each filter, so
            // each filter's first line follows the label or the previous filter.
            if (PRO_iFilters > 0)
            {
                oBuffer.Append("     Filter Keys : ");
                for (j = 0; j < PRO_oEngine.PRO_oFilters.Count; j++)
                {
                    oFilter = (FilterInfo)PRO_oEngine.PRO_oFilters[j];
                    if (oFilter.isAttached(this))
                    {
                        i = 0;
                        for (k = 0; k < oFilter.PRO_oKeysList.Count; k++)
                        {
                            aoFlds = (OMField[])oFilter.PRO_oKeysList[k];
                            if (i != 0)
                            {
                                oBuffer.Append("                   ");
                            }
                            for (l = 0; l < aoFlds.Length; l++)
                            {
                                if (aoFlds[l].OMgetDataString().Length != 0)
                                {
                                    oBuffer.Append(aoFlds[l].OMgetFieldId() + " 1 " + aoFlds[l].OMgetDataString() + " ");
                                }
                                else
                                {
                                    oBuffer.Append(aoFlds[l].OMgetFieldId() + " 0 ");
                                }
                            }
                            i++;
                            oBuffer.Append("\n");
                        }
                        if (i == 0)
                        {
                            oBuffer.Append("\n");
                        }
                    }
                }
            }
            if (PRO_bEnabled)
            {
                oBuffer.Append("          Status : enabled\n");
            }
            else
            {
                oBuffer.Append("          Status : disabled\n");
            }
            if (PRO_bActivated)
            {
                oBuffer.Append("          Active : true\n");
            }
            else
            {
                oBuffer.Append("          Active : false\n");
            }
            if (PRO_bPolled)
            {
                oBuffer.Append("    Notification : polled\n");
            }
            else
            {
                oBuffer.Append("    Notification : asynchronous\n");
            }
            if (PRO_bTacit)
            {
                oBuffer.Append("           Tacit : true\n");
            }
            else
            {
                oBuffer.Append("           Tacit : false\n");
            }
            oBuffer.Append("       Update rq : " + PRO_sUpdateRq + "\n");
            oBuffer.Append("Update cancel rq : " + PRO_sUpdateCancelRq + "\n");
            oBuffer.Append(" Timeout Enabled : " + PRO_bTimeOut + "\n");
            oBuffer.Append("   Flash Enabled : " + PRO_bNotifyFlash + "\n");
            oBuffer.Append(" Update messages : " + getUpdatesCount() + "\n");
            oBuffer.Append("  Image messages : " + getImagesCount() + "\n");
            oBuffer.Append(" Merged messages : " + getMergedCount() + "\n");
            oBuffer.Append("Currently merged : " + getCurMerged() + "\n");
            oBuffer.Append("Ignored messages : " + getIgnoredCount() + "\n");
            oBuffer.Append("Attached filters : " + PRO_iFilters + "\n");
            oBuffer.Append("\n");
            // The request is dumped only when the caller asks for it and the request exists. The
            // cache is dumped whenever one is set.
            if (bShowRq == true)
            {
                if (PRO_oRequest != null)
                {
                    PRO_oRequest.OMdump(false, oBuffer);
                }
            }
            if (PRO_oCache != null)
            {
                PRO_oCache.dump(oBuffer);
            }
            oBuffer.Append("\n\n");
        }

        //activate a watch
        protected internal void activate()
        {
            PRO_bActivated = true;
        }

        //find the presence of the specified keys in the internal keys list
        //return index or -1 if none
        protected internal int keysAt(OMField[] aoKeys)
        {
            // Returns the index of the first stored key entry that equals aoKeys field by field,
            // comparing ids and data strings, or -1 when there is none. For example, a stored
            // [(5,"A"),(7,"")] matches a probe [(5,"A"),(7,"")] but not [(5,"A")], because entries
            // of different length are skipped.
            OMField[] aoDex;
            bool bSame;
            int iFind = -1;
            for (int i = 0; i < PRO_oKeysList.Count; i++)
            {
                aoDex = (OMField[])PRO_oKeysList[i];
                bSame = true;
                if (aoKeys.Length == aoDex.Length)
                {
                    //keys correspond before combined with selectors
                    //combined with selectors, sizes should correlate
                    for (int j = 0; j < aoDex.Length; j++)
                    {
                        if (aoKeys[j].OMgetFieldId() != aoDex[j].OMgetFieldId())
                        {
                            bSame = false;
                            break;
                        }
                        // string.CompareTo uses a culture-sensitive comparison, and zero means
                        // equal. A field stored with null data would make OMgetDataString's result
                        // decide the outcome here.
                        if (aoKeys[j].OMgetDataString().CompareTo(aoDex[j].OMgetDataString()) != 0)
                        {
                            bSame = false;
                            break;
                        }
                    }
                    if (bSame == true)
                    {
                        iFind = i;
                        break;
                    }
                }
            }
            return iFind;
        }

        //find the presence of the specified fields in the internal fields list
        //return index or -1 if none
        protected internal int fieldsAt(OMField[] aoFld)
        {
            // Same search as keysAt over the subscription list. The length test is folded into the
            // loop condition, so a length mismatch leaves bSame false and the loop body never
            // runs.
            OMField[] aoDex;
            bool bSame;
            int iFind = -1;
            for (int i = 0; i < PRO_oFldsList.Count; i++)
            {
                aoDex = (OMField[])PRO_oFldsList[i];
                bSame = aoFld.Length == aoDex.Length;
                for (int j = 0; bSame && j < aoDex.Length; j++)
                {
                    if (aoFld[j].OMgetFieldId() != aoDex[j].OMgetFieldId())
                    {
                        bSame = false;
                        break;
                    }
                    if (aoFld[j].OMgetDataString().CompareTo(aoDex[j].OMgetDataString()) != 0)
                    {
                        bSame = false;
                        break;
                    }
                }
                if (bSame == true)
                {
                    iFind = i;
                    break;
                }
            }
            return iFind;
        }

        /// <summary>
        /// Allowed only for image watches with both request info and a request object. The fields
        /// are handed to the request's OMupdateRqNM, and this watch's own lists are not changed.
        /// </summary>
        protected internal void expandImage(OMField[] aoFlds)
        {
            if (PRO_iType != WATCH_IMAGE && PRO_iType != WATCH_IMAGE_AND_UPDATES)
            {
                throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "expandImage");
            }
            if (PRO_oRqInfo == null || PRO_oRequest == null)
            {
                throw OMErrors.OMcreate(11, this, "expandImage");
            }
            PRO_oRequest.OMupdateRqNM(aoFlds);
        }

        /// <summary>
        /// Same guards as expandImage, but the fields are removed through the request's
        /// OMdeleteFromRqNM.
        /// </summary>
        protected internal void contractImage(OMField[] aoFlds)
        {
            if (PRO_iType != WATCH_IMAGE && PRO_iType != WATCH_IMAGE_AND_UPDATES)
            {
                throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "expandImage");
            }
            if (PRO_oRqInfo == null || PRO_oRequest == null)
            {
                throw OMErrors.OMcreate(11, this, "expandImage");
            }
            PRO_oRequest.OMdeleteFromRqNM(aoFlds);
        }

        /// <summary>
        /// Adds a new key entry unless oSub already records this watch under these fields. Each
        /// field is copied as id plus data, even when the data is empty, and ids are not
        /// range-checked here, unlike in expandSub.
        /// </summary>
        protected internal bool expandKeys(OMField[] aoFld, OMSubscriptions oSub)
        {
            OMField[] oPair = new OMField[aoFld.Length];
            int iId;
            String sData;
            for (int i = 0; i < aoFld.Length; i++)
            {
                iId = aoFld[i].OMgetFieldId();
                sData = aoFld[i].OMgetDataString();
                oPair[i] = new OMField(iId, sData);
            }
            if (PRO_oKeysList == null)
            {
                PRO_oKeysList = new ArrayList(1);
            }
            // Duplicate detection relies only on oSub's record; the local list is not searched. A
            // false result means nothing was added, and the caller can use it to avoid sending a
            // second update request.
            IList found = (IList)oSub.OMfind(aoFld);
            if (found != null && found.Contains(this))
            {
                //the subscription already exists and this watch is attached to it
                return false;
            }
            PRO_oKeysList.Add(oPair);
            return true;
        }

        //expand WatchInfo subscriptions list
        //returns false if subscription already exists
        protected internal bool expandSub(OMField[] aoFld, OMSubscriptions oSub)
        {
            // All field ids are validated before anything is built or added, so a rejected call
            // leaves PRO_oFldsList unchanged.
            OMField[] oPair = new OMField[aoFld.Length];
            int iId;
            String sData;
            for (int i = 0; i < aoFld.Length; i++)
            {
                iId = aoFld[i].OMgetFieldId();
                if (iId < 0 || iId > RqInfo.MAX_FIELDS)
                {
                    throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "expand");
                }
                if (iId >= RqInfo.MNM_RSVD_MIN && iId <= RqInfo.MNM_RSVD_MAX)
                {
                    throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "expand");
                }
                for (int j = 0; j < RqInfo.PRO_aiRsvd.Length; j++)
                {
                    if (iId == RqInfo.PRO_aiRsvd[j])
                    {
                        throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "expand");
                    }
                }
            }
            for (int i = 0; i < aoFld.Length; i++)
            {
                iId = aoFld[i].OMgetFieldId();
                sData = aoFld[i].OMgetDataString();
                // Empty data becomes an id-only field, matching how the first constructor stores
                // selectors.
                if (sData.Length == 0)
                {
                    oPair[i] = new OMField(iId);
                }
                else
                {
                    oPair[i] = new OMField(iId, sData);
                }
            }
            if (PRO_oFldsList == null)
            {
                PRO_oFldsList = new ArrayList(1);
            }
            // As in expandKeys, the return value reports only whether oSub already links this
            // watch to these fields; a true result means the entry was appended.
            IList found = (IList)oSub.OMfind(aoFld);
            if (found != null && found.Contains(this))
            {
                //the subscription already exists and this watch is attached to it
                return false;
            }
            PRO_oFldsList.Add(oPair);
            return true;
        }

        //contract WatchInfo keys list
        //returns false if the keys are not in the list
        protected internal bool contractKeys(OMField[] aoFlds)
        {
            // Removes only the first matching key entry. PRO_oKeysList must be non-null here
            // because keysAt walks it directly. oSub is not updated by this method.
            int index = keysAt(aoFlds);
            if (index > -1)
            {
                PRO_oKeysList.RemoveAt(index);
            }
            else
            {
                return false;
            }
            return true;
        }

        //contract WatchInfo subscriptions list
        //returns false if subscription does not exist
        protected internal bool contractSub(OMField[] aoFld)
        {
            // Validates ids with the same rules as expandSub before searching, then removes the
            // first matching subscription entry. It returns false when none matches, and it does
            // not touch oSub.
            int iId, index;
            for (int i = 0; i < aoFld.Length; i++)
            {
                iId = aoFld[i].OMgetFieldId();
                if (iId < 0 || iId > RqInfo.MAX_FIELDS)
                {
                    throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "contract");
                }
                if (iId >= RqInfo.MNM_RSVD_MIN && iId <= RqInfo.MNM_RSVD_MAX)
                {
                    throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "contract");
                }
                for (int j = 0; j < RqInfo.PRO_aiRsvd.Length; j++)
                {
                    if (iId == RqInfo.PRO_aiRsvd[j])
                    {
                        throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "contract");
                    }
                }
            }
            index = fieldsAt(aoFld);
            if (index > -1)
            {
                PRO_oFldsList.RemoveAt(index);
            }
            else
            {
                return false;
            }
            return true;
        }

        //build an update request(s)
        protected internal OMMessage buildUpdatesRq()
        {
            // Writes one OMNM per key entry, then one per subscription entry, each ending with
            // field 0 set to the update request name, and appends each serialized buffer to a
            // single message. For example, the entry [(5,"A"),(7,"")] becomes 5="A", 32762="7",
            // 0=update name.
            OMMessage oMsg = new OMMessage();
            OMNM oNm;
            OMField[] aoFld;
            if (PRO_oKeysList != null)
            {
                for (int j = 0; j < PRO_oKeysList.Count; j++)
                {
                    //add WatchInfo rq keys
                    oNm = new OMNM();
                    aoFld = (OMField[])PRO_oKeysList[j];
                    for (int k = 0; k < aoFld.Length; k++)
                    {
                        // An id-only field is sent as field 32762, with the original field id
                        // written as a decimal string for its value.
                        if (aoFld[k].OMgetDataString().Length == 0)
                        {
                            oNm.OMaddData(32762, System.Convert.ToString(aoFld[k].OMgetFieldId()));
                        }
                        else
                        {
                            oNm.OMaddData(aoFld[k].OMgetFieldId(), aoFld[k].OMgetDataString());
                        }
                    }
                    oNm.OMaddData(0, PRO_sUpdateRq);
                    oMsg.OMappendBuf(oNm.OMwriteBuf());
                }
            }
            if (PRO_oFldsList != null)
            {
                for (int j = 0; j < PRO_oFldsList.Count; j++)
                {
                    //add WatchInfo attached fields
                    oNm = new OMNM();
                    aoFld = (OMField[])PRO_oFldsList[j];
                    for (int k = 0; k < aoFld.Length; k++)
                    {
                        if (aoFld[k].OMgetDataString().Length == 0)
                        {
                            oNm.OMaddData(32762, System.Convert.ToString(aoFld[k].OMgetFieldId()));
                        }
                        else
                        {
                            oNm.OMaddData(aoFld[k].OMgetFieldId(), aoFld[k].OMgetDataString());
                        }
                    }
                    oNm.OMaddData(0, PRO_sUpdateRq);
                    oMsg.OMappendBuf(oNm.OMwriteBuf());
                }
            }
            return oMsg;
        }

        //build update cancel request(s)
        protected internal OMMessage buildCancelUpdatesRq(OMSubscriptions oSub)
        {
            // Writes a cancel only for entries that oSub no longer finds, so the registry's state
            // at call time decides what is cancelled. Entries still found are skipped, and the
            // OMNM already created for them is discarded.
            OMMessage oMsg = new OMMessage();
            OMNM oNm;
            OMField[] aoFld;
            IList oList;
            if (PRO_oKeysList != null)
            {
                for (int j = 0; j < PRO_oKeysList.Count; j++)
                {
                    //send cancels for WatchInfo rq keys
                    oNm = new OMNM();
                    aoFld = (OMField[])PRO_oKeysList[j];
                    // A null result from OMfind means no watch is registered under these fields
                    // any longer, which is the only case that produces a cancel.
                    oList = (IList)oSub.OMfind(aoFld);
                    if (oList == null)
                    {
                        for (int k = 0; k < aoFld.Length; k++)
                        {
                            if (aoFld[k].OMgetDataString().Length == 0)
                            {
                                oNm.OMaddData(32762, System.Convert.ToString(aoFld[k].OMgetFieldId()));
                            }
                            else
                            {
                                oNm.OMaddData(aoFld[k].OMgetFieldId(), aoFld[k].OMgetDataString());
                            }
                        }
                        oNm.OMaddData(0, PRO_sUpdateCancelRq);
                        oMsg.OMappendBuf(oNm.OMwriteBuf());
                    }
                }
            }
            if (PRO_oFldsList != null)
            {
                for (int j = 0; j < PRO_oFldsList.Count; j++)
                {
                    //send cancels for WatchInfo subscriptions
                    oNm = new OMNM();
                    aoFld = (OMField[])PRO_oFldsList[j];
                    oList = (IList)oSub.OMfind(aoFld);
                    if (oList == null)
                    {
                        for (int k = 0; k < aoFld.Length; k++)
                        {
                            if (aoFld[k].OMgetDataString().Length == 0)
                            {
                                oNm.OMaddData(32762, System.Convert.ToString(aoFld[k].OMgetFieldId()));
                            }
                            else
                            {
                                oNm.OMaddData(aoFld[k].OMgetFieldId(), aoFld[k].OMgetDataString());
                            }
                        }
                        oNm.OMaddData(0, PRO_sUpdateCancelRq);
                        oMsg.OMappendBuf(oNm.OMwriteBuf());
                    }
                }
            }
            return oMsg;
        }

        //build update request for the specified subscription
        protected internal OMMessage buildExpandedUpdateRq(OMField[] aoFld)
        {
            // Builds the update request for one entry, such as the one just added by expandKeys or
            // expandSub, using the same field encoding as buildUpdatesRq.
            OMMessage oMsg = new OMMessage();
            OMNM oNm = new OMNM();
            //add WatchInfo rq keys
            for (int i = 0; i < aoFld.Length; i++)
            {
                if (aoFld[i].OMgetDataString().Length == 0)
                {
                    oNm.OMaddData(32762, System.Convert.ToString(aoFld[i].OMgetFieldId()));
                }
                else
                {
                    oNm.OMaddData(aoFld[i].OMgetFieldId(), aoFld[i].OMgetDataString());
                }
            }
            oNm.OMaddData(0, PRO_sUpdateRq);
            oMsg.OMappendBuf(oNm.OMwriteBuf());
            return oMsg;
        }

        //build update cancel for the specified subscription
        protected internal OMMessage buildContractedUpdateRq(OMField[] aoFld)
        {
            // Builds the cancel for one entry, with the same encoding as buildExpandedUpdateRq but
            // carrying the cancel request name in field 0.
            OMMessage oMsg = new OMMessage();
            OMNM oNm = new OMNM();
            //add WatchInfo rq keys
            for (int i = 0; i < aoFld.Length; i++)
            {
                if (aoFld[i].OMgetDataString().Length == 0)
                {
                    oNm.OMaddData(32762, System.Convert.ToString(aoFld[i].OMgetFieldId()));
                }
                else
                {
                    oNm.OMaddData(aoFld[i].OMgetFieldId(), aoFld[i].OMgetDataString());
                }
            }
            oNm.OMaddData(0, PRO_sUpdateCancelRq);
            oMsg.OMappendBuf(oNm.OMwriteBuf());
            return oMsg;
        }

        //build an image request
        protected internal OMNM buildImageRq(RqInfo oInfo, String[] asKeys)
        {
            // Builds an image request for the given request info and key values. The counts must
            // match exactly; for example, key ids [3,4] with values ["X","Y"] give 3="X", 4="Y",
            // then the interest fields, then 0 set to oInfo's request name.
            OMNM oNm = new OMNM();
            int[] aiKeys = oInfo.getKeys();
            OMField[] aoFld = null;
            if (asKeys.Length != aiKeys.Length)
            {
                throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "buildImageRq");
            }
            for (int i = 0, n = aiKeys.Length; i < n; i++)
            {
                oNm.OMaddData(aiKeys[i], asKeys[i]);
            }
            // Interest fields come from the watch's own PRO_oRqInfo, while the key ids and the
            // request name come from oInfo.
            aoFld = PRO_oRqInfo.getInterestFields();
            if (aoFld != null)
            {
                for (int i = 0; i < aoFld.Length; i++)
                {
                    oNm.OMaddData(aoFld[i]);
                }
            }
            oNm.OMaddData(0, oInfo.getRqName());
            return oNm;
        }

        /// <summary>
        /// Builds the image request from the watch's own request info and the key values copied at
        /// construction. It needs PRO_oRqInfo, so it applies only to watches built by the first
        /// constructor.
        /// </summary>
        protected internal OMNM buildImageRq()
        {
            OMNM oNm = new OMNM();
            int[] aiKeys = PRO_oRqInfo.getKeys();
            OMField[] aoFld = null;
            for (int i = 0, n = aiKeys.Length; i < n; i++)
            {
                oNm.OMaddData(aiKeys[i], PRO_asKeys[i]);
            }
            aoFld = PRO_oRqInfo.getInterestFields();
            if (aoFld != null)
            {
                for (int i = 0; i < aoFld.Length; i++)
                {
                    oNm.OMaddData(aoFld[i]);
                }
            }
            oNm.OMaddData(0, PRO_oRqInfo.getRqName());
            return oNm;
        }

        //set the WatchInfo internal cache
        public void setMux(int[] aiKeys)
        {
            // A watch can hold only one cache at a time. A second setMux throws until clearMux has
            // dropped the first, and the lock keeps a concurrent notifyAsync or notifyPolled from
            // seeing a half-set state.
            lock (this)
            {
                if (PRO_oCache != null)
                {
                    throw OMErrors.OMcreate(8, this, "setMux");
                }
                PRO_oCache = new OmneCache(aiKeys);
            }
        }

        public void setMux(int iSize, int[] aiKeys)
        {
            lock (this)
            {
                if (PRO_oCache != null)
                {
                    throw OMErrors.OMcreate(8, this, "setMux");
                }
                PRO_oCache = new OmneCache(iSize, aiKeys);
            }
        }

        /// <summary>
        /// Throws when there is no cache. Afterwards a polled watch merges updates into PRO_oCurNm
        /// again, and any changes still held in the dropped cache are not delivered.
        /// </summary>
        public void clearMux()
        {
            lock (this)
            {
                if (PRO_oCache == null)
                {
                    throw OMErrors.OMcreate(11, this, "cleartMux");
                }
                PRO_oCache = null;
            }
        }

        //set the WatchInfo polled
        protected internal void setPolled()
        {
            // Starts a fresh, empty merge target and zero count, so notifyPolled stays quiet until
            // notifyAsync has merged at least one update.
            lock (this)
            {
                PRO_bPolled = true;
                PRO_oCurNm = new OMNM();
                PRO_lCurMerged = 0;
            }
        }

        //set the WatchInfo asynchronous
        protected internal void setAsync()
        {
            // Discards any merged update that has not been delivered yet. Later updates are passed
            // to the callback as they arrive.
            lock (this)
            {
                PRO_bPolled = false;
                PRO_oCurNm = null;
                PRO_lCurMerged = 0;
            }
        }

        //evoke the callback, increment meters
        protected internal void notifyImage(OMNM oNm)
        {
            // Images are counted before the gating check, so PRO_lImages includes ignored ones.
            // Images have no duplicate check by sequence number.
            lock (this)
            {
                PRO_lImages++;
                if (!PRO_bDeleted && PRO_bEnabled)
                {
                    try
                    {
                        PRO_oNotify.notify(oNm, OmneStreamEngine.IMAGE_CB, this, PRO_oContext);
                        PRO_lCallbackFired++;
                    }
                    catch (Exception)
                    {
                        //swallow callback errors so they don't escape stream engine
                    }
                }
                else
                {
                    PRO_lIgnored++;
                }
            }
        }

        //evoke the callback on update, increment meters
        protected internal void notifyAsync(OMNM oNm, long lSeqNum)
        {
            lock (this)
            {
                PRO_lUpdates++;
                // Duplicates are checked only on the enabled path. Only a number equal to the last
                // one processed is dropped: the sequence 5, 5, 4 delivers 5, drops the second 5,
                // then delivers 4 and records it.
                if (!PRO_bDeleted && PRO_bEnabled)
                {
                    //before we check anything just throw away dupes
                    if (PRO_lLastProcSeqNum == lSeqNum)
                    {
                        //duplicate
                        return;
                    }
                    PRO_lLastProcSeqNum = lSeqNum;

                    //watch is not polled, fire callback
                    if (!PRO_bPolled)
                    {
                        // The callback count is raised even when the client callback throws,
                        // unlike in notifyImage.
                        try
                        {
                            PRO_oNotify.notify(oNm, OmneStreamEngine.UPDATE_CB, this, PRO_oContext);
                        }
                        catch (Exception)
                        {
                            //swallow callback errors so they don't escape stream engine
                        }
                        PRO_lCallbackFired++;
                    }
                    //watch is polled merge it
                    else
                    {
                        // A polled update goes into the cache when one is set, and otherwise into
                        // PRO_oCurNm. Both counters rise here, and PRO_lCurMerged is what later
                        // makes notifyPolled deliver.
                        if (PRO_oCache != null)
                        {
                            //there is a mux, update it
                            PRO_oCache.update(oNm);
                        }
                        else
                        {
                            //there is no mux, update current OMNM
                            PRO_oCurNm.OMmerge(oNm);
                        }
                        PRO_lMergedUpdates++;
                        PRO_lCurMerged++;
                    }
                }
                else
                {
                    //count ignored
                    PRO_lIgnored++;
                }
            }
        }

        //evoke the callback on poll
        protected internal void notifyPolled()
        {
            // Delivers buffered updates only for an enabled, not deleted, polled watch with at
            // least one merged update. A cache's changed list is delivered one callback per item;
            // without a cache, PRO_oCurNm goes out in a single callback.
            IList oList;
            OMNM oNm;
            OMNM oTmp;
            int i, iSize;
            lock (this)
            {
                oList = null;
                oNm = null;
                oTmp = null;
                if (!PRO_bDeleted && PRO_bEnabled == true && PRO_bPolled == true && PRO_lCurMerged > 0)
                {
                    //make sure we clean it up if required
                    try
                    {
                        // The replacement OMNM is created before any callback, so the finally
                        // block always installs an empty merge target and zeroes the count. This
                        // holds even when a callback throws part way through the cache list, and
                        // the remaining items are then skipped.
                        try
                        {
                            //make a new merged update
                            oNm = new OMNM();
                            if (PRO_oCache != null)
                            {
                                //cache is there, pick up update list and issue callback for each item on it
                                oList = PRO_oCache.getChanged();
                                for (i = 0, iSize = oList.Count; i < iSize; i++)
                                {
                                    oTmp = (OMNM)oList[i];
                                    PRO_oNotify.notify(oTmp, OmneStreamEngine.UPDATE_CB, this, PRO_oContext);
                                    PRO_lCallbackFired++;
                                }
                            }
                            else
                            {
                                //no cache, issue callback on the single one
                                PRO_oNotify.notify(PRO_oCurNm, OmneStreamEngine.UPDATE_CB, this, PRO_oContext);
                                PRO_lCallbackFired++;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    finally
                    {
                        //put a new one in
                        PRO_oCurNm = oNm;
                        PRO_lCurMerged = 0;
                    }
                }
            }
        }

        //evoke callback on flash
        protected internal void notifyFlashOn(OMNM oNm)
        {
            // The flasher toggles and PRO_bFlashState becomes true even while the watch is
            // disabled or deleted. Only the FLASH_ON callback is gated by those flags, not by
            // PRO_bNotifyFlash.
            lock (this)
            {
                //toggle flash state
                PRO_oFlasher.change();

                if (!PRO_bDeleted && PRO_bEnabled)
                {
                    //fire the callback
                    try
                    {
                        // The message that triggered the flash is handed to the client as is.
                        PRO_oNotify.notify(oNm,
                              OmneStreamEngine.FLASH_ON_CB,
                              this,
                              PRO_oContext);
                        PRO_lCallbackFired++;
                    }
                    catch (Exception)
                    {
                        //swallow callback errors so they don't escape stream engine
                    }
                }
                //mark flash state on
                PRO_bFlashState = true;
            }
        }

        protected internal void notifyFlashOff()
        {
            // The flash state is cleared before the callback and whether or not the callback
            // fires. The callback receives a null message.
            lock (this)
            {
                //mark flash state off
                PRO_bFlashState = false;

                //fire notification
                if (!PRO_bDeleted && PRO_bEnabled && PRO_bNotifyFlash)
                {
                    // Runs only when flash notification is enabled, on top of the usual deleted
                    // and enabled gating.
                    try
                    {
                        PRO_oNotify.notify(null,
                              OmneStreamEngine.FLASH_OFF_CB,
                              this,
                              PRO_oContext);
                        PRO_lCallbackFired++;
                    }
                    catch (Exception)
                    {
                        //swallow callback errors so they don't escape stream engine
                    }
                }
            }
        }

        //evoke callback on timeout
        protected internal void notifyTimeOut()
        {
            // Passes a null message. Only the deleted and enabled flags gate this callback;
            // PRO_bTimeOut is not read here.
            lock (this)
            {
                if (!PRO_bDeleted && PRO_bEnabled)
                {
                    try
                    {
                        PRO_oNotify.notify(null,
                              OmneStreamEngine.TIMEOUT_CB,
                              this,
                              PRO_oContext);
                        PRO_lCallbackFired++;
                    }
                    catch (Exception)
                    {
                        //swallow callback errors so they don't escape stream engine
                    }
                }
            }
        }
    }
}
