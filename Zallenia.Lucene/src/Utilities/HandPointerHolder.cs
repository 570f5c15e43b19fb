/*
 * Static slot for the shared IHandPointer; reading it before a non-null value is assigned throws.
 */
using System;

namespace Zallenia.Lucene.Utilities
{
	/**
	 * Provides IHandPointer instance.
	 */
	public static class HandPointerHolder
	{
		private static IHandPointer handPointer;

		public static IHandPointer HandPointer
		{
			get
			{
				if (handPointer == null)
				{
					throw new Exception("Hand Pointer is not available");
				}
				else
				{
					return handPointer;
				}
			}
			set
			{
				handPointer = value;
			}
		}
	}
}
