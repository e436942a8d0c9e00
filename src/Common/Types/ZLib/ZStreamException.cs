/*
 * An IOException subtype, so handlers catching IOException also catch it.
 */
using System.IO;

namespace torneTec.Common.Types.ZLib
{
  public class ZStreamException : IOException
  {
    public ZStreamException()
      : base()
    {

    }
    public ZStreamException(string s)
      : base(s)
    {

    }

  }
}
