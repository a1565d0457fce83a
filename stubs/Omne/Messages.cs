// Part of the OMNE stand-in (stubs/Omne): the message types of the OMNE runtime. Written from
// their callers in src/ and from STANDIN.md; the byte encoding is the stand-in's own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace com.prideren.omne.om {

public class OMByteBuffer {
  protected internal byte[] PRO_abData;

  public OMByteBuffer(byte[] abData) {
    PRO_abData = abData;
  }

  public byte[] OMgetBytes() {
    return PRO_abData;
  }
}

public class OMField {
  protected internal int PRO_iId;
  protected internal byte[] PRO_abData; // null when the field has no data

  public OMField(int iId) {
    PRO_iId = iId;
  }

  public OMField(int iId, string sData) {
    PRO_iId = iId;
    PRO_abData = Encoding.UTF8.GetBytes(sData);
  }

  protected internal OMField(int iId, byte[] abData) {
    PRO_iId = iId;
    PRO_abData = abData;
  }

  public int OMgetFieldId() {
    return PRO_iId;
  }

  public string OMgetDataString() {
    return PRO_abData == null ? "" : Encoding.UTF8.GetString(PRO_abData);
  }

  public int OMgetCurLen() {
    return PRO_abData == null ? 0 : PRO_abData.Length;
  }

  public OMByteBuffer OMgetData() {
    return new OMByteBuffer(PRO_abData ?? new byte[0]);
  }
}

// one or more NMs; every field call works on the current one
public class OMNM {
  protected internal List<List<OMField>> PRO_oNms = new List<List<OMField>>();
  protected internal int PRO_iCur;

  public OMNM() {
    PRO_oNms.Add(new List<OMField>());
  }

  public OMNM(OMByteBuffer oBuf) {
    BinaryReader oIn = new BinaryReader(new MemoryStream(oBuf.OMgetBytes()));
    while (oIn.BaseStream.Position < oIn.BaseStream.Length) {
      List<OMField> oFlds = new List<OMField>();
      for (int c = oIn.ReadInt32(); c > 0; c--) {
        int iId = oIn.ReadInt32();
        int iLen = oIn.ReadInt32();
        oFlds.Add(new OMField(iId, iLen < 0 ? null : oIn.ReadBytes(iLen)));
      }
      PRO_oNms.Add(oFlds);
    }
    if (PRO_oNms.Count == 0) {
      PRO_oNms.Add(new List<OMField>());
    }
  }

  protected internal List<OMField> PRO_oFlds {
    get { return PRO_oNms[PRO_iCur]; }
  }

  public bool OMfirst() {
    PRO_iCur = 0;
    return PRO_oFlds.Count > 0;
  }

  public bool OMnext() {
    if (PRO_iCur + 1 >= PRO_oNms.Count) {
      return false;
    }
    PRO_iCur++;
    return true;
  }

  public void OMaddData(int iId, string sData) {
    PRO_oFlds.Add(new OMField(iId, sData));
  }

  public void OMaddData(OMField oFld) {
    PRO_oFlds.Add(new OMField(oFld.PRO_iId, oFld.PRO_abData));
  }

  public void OMaddField(int iId) {
    PRO_oFlds.Add(new OMField(iId));
  }

  public int OMgetFieldCount(int iId) {
    return PRO_oFlds.FindAll(f => f.PRO_iId == iId).Count;
  }

  public OMField OMgetData(int iId, int iOcc) {
    List<OMField> oFound = PRO_oFlds.FindAll(f => f.PRO_iId == iId);
    return iOcc < oFound.Count ? oFound[iOcc] : null;
  }

  public string OMgetDataString(int iId, int iOcc) {
    OMField oFld = OMgetData(iId, iOcc);
    return oFld == null ? null : oFld.OMgetDataString();
  }

  public void OMcopyField(OMNM oTo, int iId) {
    foreach (OMField oFld in PRO_oFlds.FindAll(f => f.PRO_iId == iId)) {
      oTo.OMaddData(oFld);
    }
  }

  public void OMmerge(OMNM oNm) {
    foreach (OMField oFld in oNm.PRO_oFlds) {
      int iAt = PRO_oFlds.FindIndex(f => f.PRO_iId == oFld.PRO_iId);
      if (iAt < 0) {
        OMaddData(oFld);
      } else {
        PRO_oFlds[iAt] = new OMField(oFld.PRO_iId, oFld.PRO_abData);
      }
    }
  }

  // replaces every occurrence of the id by one field holding sData
  protected internal void OMsetData(int iId, string sData) {
    PRO_oFlds.RemoveAll(f => f.PRO_iId == iId);
    OMaddData(iId, sData);
  }

  public OMByteBuffer OMwriteBuf() {
    MemoryStream oMem = new MemoryStream();
    BinaryWriter oOut = new BinaryWriter(oMem);
    oOut.Write(PRO_oFlds.Count);
    foreach (OMField oFld in PRO_oFlds) {
      oOut.Write(oFld.PRO_iId);
      oOut.Write(oFld.PRO_abData == null ? -1 : oFld.PRO_abData.Length);
      if (oFld.PRO_abData != null) {
        oOut.Write(oFld.PRO_abData);
      }
    }
    return new OMByteBuffer(oMem.ToArray());
  }

  public OMMessage OMwriteMsg() {
    OMMessage oMsg = new OMMessage();
    oMsg.OMappendBuf(OMwriteBuf());
    return oMsg;
  }

  public int OMgetCurMsgLen() {
    return OMwriteBuf().OMgetBytes().Length;
  }

  // a copy of the current NM
  protected internal OMNM OMcopy() {
    return new OMNM(OMwriteBuf());
  }

  public void OMdump(StringBuilder oBuf) {
    foreach (OMField oFld in PRO_oFlds) {
      oBuf.Append(oFld.PRO_abData == null ? oFld.PRO_iId + " 0 " : oFld.PRO_iId + " 1 " + oFld.OMgetDataString() + " ");
    }
    oBuf.Append("\n");
  }

  public override string ToString() {
    StringBuilder oBuf = new StringBuilder();
    OMdump(oBuf);
    return oBuf.ToString().TrimEnd();
  }
}

// a sequence of encoded NMs
public class OMMessage {
  protected internal MemoryStream PRO_oBytes = new MemoryStream();

  public void OMappendBuf(OMByteBuffer oBuf) {
    PRO_oBytes.Write(oBuf.OMgetBytes(), 0, oBuf.OMgetBytes().Length);
  }

  public void OMappendMsg(OMMessage oMsg) {
    OMappendBuf(oMsg.OMgetBuf());
  }

  public int OMgetMsgLen() {
    return (int)PRO_oBytes.Length;
  }

  public OMByteBuffer OMgetBuf() {
    return new OMByteBuffer(PRO_oBytes.ToArray());
  }

  // the NMs of the message, one by one
  public List<OMNM> OMgetNMs() {
    List<OMNM> oList = new List<OMNM>();
    if (OMgetMsgLen() > 0) {
      OMNM oNm = new OMNM(OMgetBuf());
      for (bool bMore = oNm.OMfirst(); bMore; bMore = oNm.OMnext()) {
        oList.Add(oNm.OMcopy());
      }
    }
    return oList;
  }
}

}
