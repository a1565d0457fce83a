/*
 * Hands out pages of the lexed encoder as OseStdPage instances wired to this encoder's channel and
 * engine. Both the cache lookup and fresh creation go through the base class, then cast the result
 * and inject the current channel and engine. Call setChannel and setEngine before pages are
 * fetched; until then pages receive null for both. An object of any other type is reported as a
 * protocol error.
 */
using com.prideren.omne.om;
using com.prideren.omne.omnechannel;
namespace com.prideren.omne.ose
{
    public class OseEnc : OMLexedEnc
    {
        protected internal OmneChannel PRO_oChannel;
        protected internal OmneStreamEngine PRO_oEngine;

        public OseEnc(OMNEVerse oController, string sName) : base(oController, sName)
        {
            // Runs the override below, so a new encoder starts with base state reset and no
            // channel or engine.
            initOMLexedEnc();
        }

        public virtual void setChannel(OmneChannel oChannel)
        {
            this.PRO_oChannel = oChannel;
        }

        public virtual void setEngine(OmneStreamEngine oEngine)
        {
            this.PRO_oEngine = oEngine;
        }

        protected override System.Object getCachedObject(string sPage)
        {
            object oCached = base.getCachedObject(sPage);
            // A cache miss is passed through as null, with no cast or injection.
            if (oCached == null)
            {
                return oCached;
            }
            OseStdPage oOsePage;
            try
            {
                oOsePage = (OseStdPage) oCached;
            }
            catch (System.InvalidCastException)
            {
                throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "getCachedObj");
            }
            // Injection repeats on every fetch, so a cached page is given whatever channel and
            // engine the encoder holds now, replacing those it had before.
            oOsePage.setChannel(this.PRO_oChannel);
            oOsePage.setEngine(this.PRO_oEngine);
            return oOsePage;
        }

        protected override System.Object createInstance(string sPackage, string sPage)
        {
            object oCreated = base.createInstance(sPackage, sPage);
            OseStdPage oOsePage;
            try
            {
                oOsePage = (OseStdPage) oCreated;
            }
            catch (System.InvalidCastException)
            {
                throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "createInstance");
            }
            // Newly created pages are wired the same way as cached ones, so callers see identical
            // setup either way.
            oOsePage.setChannel(this.PRO_oChannel);
            oOsePage.setEngine(this.PRO_oEngine);
            return oOsePage;
        }

        protected override void initOMLexedEnc()
        {
            base.initOMLexedEnc();
            this.PRO_oChannel = null;
            this.PRO_oEngine = null;
        }
    }
}
