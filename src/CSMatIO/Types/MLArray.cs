using System;

namespace torneTec.CSMatIO.Types
{
    /// <summary>
    /// The base class of the MATLAB arrays: their name, dimensions, class and attributes
    /// </summary>
    public class MLArray
    {
        /// <summary>
        /// MATLAB's class id of a double array
        /// </summary>
        public const int mxDOUBLE_CLASS = 6;

        private readonly String name;
        private readonly int[] dims;
        private readonly int type;
        private readonly int attributes;

        /// <summary>
        /// Create a new MATLAB array
        /// </summary>
        /// <param name="name">String array containing the name of the MATLAB array</param>
        /// <param name="dims">An integer array containing the size of the MATLAB array</param>
        /// <param name="type">The class id of the array</param>
        /// <param name="attributes">Real or imaginary</param>
        public MLArray(String name, int[] dims, int type, int attributes)
        {
            this.name = name;
            this.dims = (int[])dims.Clone();
            this.type = type;
            this.attributes = attributes;
        }

        /// <summary>
        /// The name of the array
        /// </summary>
        public String Name
        {
            get { return name; }
        }

        /// <summary>
        /// The dimensions of the array
        /// </summary>
        public int[] Dimensions
        {
            get { return (int[])dims.Clone(); }
        }

        /// <summary>
        /// The class id of the array
        /// </summary>
        public int Type
        {
            get { return type; }
        }

        /// <summary>
        /// The attributes of the array
        /// </summary>
        public int Attributes
        {
            get { return attributes; }
        }
    }
}
