using System;
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
	/// <summary> Class which contains all of the information necessary to register and
	/// make a request with a data service for a watch or system request.
	/// </summary>
	
public class RqInfo : OMPrimal
{
    /* array of keys for Watch */
    protected internal int[] PRO_aiKeys;
    /* request name for Watch */
    protected internal System.String PRO_sRqName;
    /* array of selector fields for the Watch request */
    protected internal int[] PRO_aiSelFlds;
    /* array of selector data for the Watch request */
    protected internal System.String[] PRO_asSelData;
    /* array of interest fields fields for the Watch */
    protected internal int[] PRO_aiIntFlds;
    /* array of interest fields for the Watch data */
    protected internal System.String[] PRO_asIntData;

    /// <summary>
    /// Fields 32000 through 32767 (0x7fff) inclusive are reserved. They are rejected as keys,
    /// selectors and interest fields.
    /// </summary>
    internal static int MNM_RSVD_MIN = 32000;
    internal static int MNM_RSVD_MAX = 0x7fff;
    /// <summary>
    /// These single fields are rejected as well. The trailing 0 means field 0 is never accepted.
    /// </summary>
    internal static int[] PRO_aiRsvd = { 20005, 20011, 10102, 20023, 20024, 20019, 20027, 0 };

    /// <summary>
    /// The upper bound is inclusive, so 65536 passes the range check.
    /// </summary>
    public const int MAX_FIELDS = 65536;
    /// <summary>
    /// Null keys or a null name throw. An empty key array is accepted, but an empty name is not.
    /// Every check runs before anything is stored.
    /// </summary>
    protected internal RqInfo(int[] aiKeys, String sRqName)
    {
        /* validate parameters assure no null access */
        if (aiKeys == null || sRqName == null)
        {
            throw OMErrors.OMcreate(11, this, "RqInfo");
        }

        /* assure fields w/in range */
        for (int i = 0; i < aiKeys.Length; i++)
        {
            if (aiKeys[i] < 0 || aiKeys[i] > MAX_FIELDS)
            {
                throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "RqInfo");
            }

            if (aiKeys[i] >= MNM_RSVD_MIN && aiKeys[i] <= MNM_RSVD_MAX)
            {
                throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "RqInfo");
            }

            for (int j = 0; j < PRO_aiRsvd.Length; j++)
            {
                if (aiKeys[i] == PRO_aiRsvd[j])
                {
                    throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "RqInfo");
                }
            }
        }

        if (sRqName.Length == 0)
        {
            throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "RqInfo");
        }

        /* 
            * no multiple threads can access here since this object
            * gets created pre-concurrent access, so no synchronization is
            * required
            */
        PRO_aiKeys = new int[aiKeys.Length];
        for (int i = 0; i < aiKeys.Length; i++)
        {
            PRO_aiKeys[i] = aiKeys[i];
        }

        PRO_sRqName = sRqName;
    }
	
	/// <summary> Method to return the request name.
	/// 
        /// 
        /// </summary>
        /// <postcondition> result <> null
        /// 
        /// </postcondition>
	public virtual System.String getRqName()
	{
		return PRO_sRqName;
	}

    /// <summary> Method to return the keys to use in the page request.
    /// 
    /// </summary>
    /// <postcondition> result <> null
    /// 
    /// </postcondition>
	public virtual int[] getKeys()
	{
		// Returns the stored array itself, not a copy, so changes by the caller alter this
		// request.
		return PRO_aiKeys;
	}

    /// <summary>
    /// Both arrays pair up by index. A null data entry is allowed and marks a field with no data.
    /// Every field is checked before storing, so a rejected call keeps the previous selectors.
    /// </summary>
    public virtual void setSelectors(int[] aiSelFlds, System.String[] asSelData)
    {
        /* validate params, assure no null access */
        if ((aiSelFlds == null) || (asSelData == null))
        {
            throw OMErrors.OMcreate(11, this, "setSelectors");
        }

        if (aiSelFlds.Length != asSelData.Length)
        {
            throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "setSelectors");
        }

        for (int i = 0; i < aiSelFlds.Length; i++)
        {
            if (aiSelFlds[i] < 0 || aiSelFlds[i] > MAX_FIELDS)
            {
                throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "setSelectors");
            }

            if (aiSelFlds[i] >= MNM_RSVD_MIN && aiSelFlds[i] <= MNM_RSVD_MAX)
            {
                throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "setSelectors");
            }

            for (int j = 0; j < PRO_aiRsvd.Length; j++)
            {
                if (aiSelFlds[i] == PRO_aiRsvd[j])
                {
                    throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "setSelectors");
                }
            }
        }

        // Copies are kept so the caller may reuse its arrays. An empty pair gives zero selectors,
        // which differs from the null left by clearSelectors.
        PRO_aiSelFlds = new int[aiSelFlds.Length];
        PRO_asSelData = new string[asSelData.Length];

        for (int i = 0; i < aiSelFlds.Length; i++)
        {
            PRO_aiSelFlds[i] = aiSelFlds[i];
            PRO_asSelData[i] = asSelData[i];
        }
    }

    /// <summary> method to return the selector fields of the watch.
    /// 
    /// 
    /// </summary>
    /// <postcondition> result = null or result.length = 0
    /// 
    /// </postcondition>
	public virtual OMField[] getSelectors()
	{
		// Null means selectors were never set or have been cleared.
		if (PRO_aiSelFlds == null)
		{
			return null;
		}
		
		OMField[] oSels;
		int iLen = PRO_aiSelFlds.Length;
		
		oSels = new OMField[iLen];
		
		int iFld;
		System.String sData;
		
		for (int i = 0; i < iLen; i++)
		{
			iFld = PRO_aiSelFlds[i];
			sData = PRO_asSelData[i];
			
			// A field without data becomes a field-only OMField.
			if (sData == null)
			{
				oSels[i] = new OMField(iFld);
			}
			else
			{
				oSels[i] = new OMField(iFld, sData);
			}
		}
		
		return oSels;
	}
	
	/// <summary> Method to clear all the selectors - if the register is resent, then
	/// no selectors would be changed if none are specifed (this is the same
	/// as passing two null parameters into setSelectors)
	/// </summary>
	public  void  clearSelectors()
	{
		PRO_aiSelFlds = null;
		PRO_asSelData = null;
	}
	
	/// <summary> Method to set the interest fields and data.
	/// 
        /// 
        /// </summary>
        /// <exception cref="OMException.OM_BAD_PARAMETERS_ERROR">
        /// ((aiIntFlds == null)
        /// 
        /// || (asIntData == null) || (aiIntFlds.length != asIntData.length))
        /// </exception>
        /// <exception cref="OMException.OM_BAD_FIELD_ERROR">
        /// if all the fields are not within the field rang or if all the fields
        /// are not supported by the NMCodec.
        /// 
        /// 
        /// </exception>
    /// <postcondition> (this.PRO_aiIntFlds [] = aiIntFlds.clone () &&
    /// 
    /// this.PRO_asIntData [] = asIntData.clone ())
    /// 
    /// </postcondition>
	public virtual void  setInterestFields(int[] aiIntFlds, System.String[] asIntData)
	{
		/* validate the parameters, assure no null access */
		if ((aiIntFlds == null) || (asIntData == null))
		{
			throw OMErrors.OMcreate(11, this, "setInterestFields");
		}
		
		if (aiIntFlds.Length != asIntData.Length)
		{
			throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "setInterestFields");
		}
		
		// Same range and reserved-field rules as for keys and selectors.
		for (int i = 0; i < aiIntFlds.Length; i++)
		{
			if (aiIntFlds[i] < 0 || aiIntFlds[i] > MAX_FIELDS)
			{
				throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "setInterestFields");
			}
			
			if (aiIntFlds[i] >= MNM_RSVD_MIN && aiIntFlds[i] <= MNM_RSVD_MAX)
			{
				throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "setInterestFields");
			}
			
			for (int j = 0; j < PRO_aiRsvd.Length; j++)
			{
				if (aiIntFlds[i] == PRO_aiRsvd[j])
				{
					throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "setInterestFields");
				}
			}
		}
		
		// Copied as in setSelectors. A call rejected above leaves earlier interest fields in
		// place.
		PRO_aiIntFlds = new int[aiIntFlds.Length];
		PRO_asIntData = new string[asIntData.Length];
		
		for (int i = 0; i < aiIntFlds.Length; i++)
		{
			PRO_aiIntFlds[i] = aiIntFlds[i];
			PRO_asIntData[i] = asIntData[i];
		}
	}
	
	/// <summary> Method to return the interest fields of the watch.
	/// 
        /// 
        /// </summary>
        /// <postcondition> result = null or result.length = 0
        /// 
        /// </postcondition>
       public virtual OMField[] getInterestFields()
       {
          // Null means interest fields were never set or have been cleared. Empty arrays give an
          // empty result instead.
          if (PRO_aiIntFlds == null)
          {
             return null;
          }

          OMField[] oIntFlds;
          int iLen = PRO_aiIntFlds.Length;
	
	        oIntFlds = new OMField[iLen];

	        int iFld;
		String sData;
		
		for (int i = 0; i < iLen; i++) 
		{
			iFld = PRO_aiIntFlds[i];
			sData = PRO_asIntData[i];
			
			if (sData == null)
			{
				oIntFlds[i] = new OMField(iFld);
			}
			else
			{
				oIntFlds[i] = new OMField(iFld, sData);
			}
		}
		
		return oIntFlds;
        }

        /// <summary> Method to clear all the interest fields - if the register is resent, then
        /// no interest fields would be changed if none are specifed (this is the same
        /// as passing two null parameters into setInterestFields)
        /// </summary>
        public void clearInterestFields()
        {
            PRO_aiIntFlds = null;
            PRO_asIntData = null;
        }

        /// <summary> Method to write the Watch to a string for debugging purposes.
        /// Intended to be be invoked from the console when in debug mode.
        /// 
        /// 
        /// </summary>
        public virtual void OMdump()
        {
            // Writes to standard output. Use the buffer overload to capture the text instead.
            System.Text.StringBuilder oBuffer = new System.Text.StringBuilder();

            OMdump(oBuffer);

            System.Console.Out.WriteLine(oBuffer.ToString());
        }

        /// <summary> Method to dump the RqInfo to a supplied buffer.
        /// 
        /// 
        /// </summary>
        /// <precondition> oBuffer <> null
        /// 
        /// </precondition>
        public virtual void OMdump(System.Text.StringBuilder oBuffer)
        {
            oBuffer.Append("      Request Name : " + getRqName() + "\n");

            oBuffer.Append("              Keys : ");
            // Keys are printed in stored order, each followed by a space.
            for (int i = 0; i < PRO_aiKeys.Length; i++)
            {
                oBuffer.Append(PRO_aiKeys[i] + " ");
            }
            oBuffer.Append("\n");

            oBuffer.Append("         Selectors : ");

            if (PRO_aiSelFlds != null)
            {
                for (int i = 0; i < PRO_aiSelFlds.Length; i++)
                {
                    // Each entry is written as the field number, then 0 when it has no data, or 1
                    // followed by the data.
                    if (PRO_asSelData[i] == null)
                    {
                        oBuffer.Append(PRO_aiSelFlds[i] + " 0 ");
                    }
                    else
                    {
                        oBuffer.Append(PRO_aiSelFlds[i] + " 1 " + PRO_asSelData[i] + " ");
                    }
                }
            }

            oBuffer.Append("\n");

            oBuffer.Append("Fields of Interest : ");

            if (PRO_aiIntFlds != null)
            {
                for (int i = 0; i < PRO_aiIntFlds.Length; i++)
                {
                    if (PRO_asIntData[i] == null)
                    {
                        oBuffer.Append(PRO_aiIntFlds[i] + " 0 ");
                    }
                    else
                    {
                        oBuffer.Append(PRO_aiIntFlds[i] + " 1 " + PRO_asIntData[i] + " ");
                    }
                }
            }

            oBuffer.Append("\n\n");
        }
    }
}
