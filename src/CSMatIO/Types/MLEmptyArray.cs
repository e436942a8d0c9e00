using System;

namespace torneTec.CSMatIO.Types
{
    /// <summary>
    /// The MLEmptyArray class represents an empty numeric matlab array, double class by definition
    /// </summary>
    public class MLEmptyArray : MLArray
	{
		/// <summary>
		/// The default constructor
		/// </summary>
		public MLEmptyArray()
			: base (null,new int[2], MLArray.mxDOUBLE_CLASS, 0)
		{
		}

		/// <summary>
		/// The constructor with array name specified
		/// </summary>
		/// <param name="name">String array containing the name of the MATLAB array</param>
		public MLEmptyArray(String name)
			: base(name,new int[2], MLArray.mxDOUBLE_CLASS, 0)
		{
		}

		/// <summary>
		/// Create a new MATLABs empty array
		/// </summary>
		/// <param name="name">String array containing the name of the MATLAB array</param>
		/// <param name="dims">An integer array containing the desired size of the MATLAB array</param>
		/// <param name="type">A valid data type for this array</param>
		/// <param name="attributes">Real or imaginary</param>
		public MLEmptyArray(String name, int[] dims, int type, int attributes)
			: base(name, dims, type, attributes)
		{
		}
	}
}
