/*
 * Declares a Style resource class whose static constructor updates resource ID values before first
 * use.
 */
#pragma warning disable 1591

namespace CYLAREX.Droid
{
	public partial class Resource
	{
		public partial class Style
		{
			
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			/// <summary>
			/// The private constructor keeps the class from being instantiated.
			/// </summary>
			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
