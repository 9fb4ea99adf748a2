namespace GardeVik.Rendering
{
	public static class ObjectExtensions
	{
		/// <summary>
		/// True when the reference is set but the engine object behind it was destroyed.
		/// </summary>
		public static bool WasDestroyed(this UnityEngine.Object obj)
		{
			return (object)obj != null && obj == null;
		}
	}
}
