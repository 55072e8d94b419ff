/*
 * Pairs an attachment's parameters with the name to show for it, with value equality based only on
 * index and display name. Two instances with the same index and name are equal even if their
 * Params differ, and the hash uses the index alone, which keeps equal instances on equal hashes.
 */
using System;

namespace Solsarel.Cnc.Machine.Attachments.Gui
{

	public class AttachmentDisplayVm : IEquatable<AttachmentDisplayVm>
	{
		
		public AttachmentParams Params { get; }
		
		public string DisplayName { get; }
		public int Index => Params.Index.Value;
		
		public AttachmentDisplayVm(AttachmentParams attachmentParams, string displayName)
		{
			Params = attachmentParams;
			DisplayName = displayName;
		}

		public bool Equals(AttachmentDisplayVm other)
		{
			
			if (other == null)
			{
				return false;
			}
			
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			
			// Params is deliberately left out of the comparison; only index and display name
			// count.
			return
				Index == other.Index &&
					string.Equals(DisplayName, other.DisplayName);
			
		}
		
		public override bool Equals(object obj)
		{
			return Equals(obj as AttachmentDisplayVm);
		}

		public override int GetHashCode()
		{
			return Index;
		}

		/// <summary>
		/// Uses the static object.Equals, which handles null operands before calling the virtual
		/// Equals, so null == null is true and a single null is false.
		/// </summary>
		public static bool operator==(AttachmentDisplayVm left, AttachmentDisplayVm right)
		{
			return Equals(left, right);
		}
		
		public static bool operator!=(AttachmentDisplayVm left, AttachmentDisplayVm right)
		{
			return !Equals(left, right);
		}
		
	}
	
}
