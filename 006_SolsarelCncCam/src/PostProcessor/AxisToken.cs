/*
 * Pairs an axis mask with a string token kept in a modal value state, exposing that state's change
 * flag and Synchronize call.
 */
namespace Solsarel.Cnc.Cam.PostProcessor
{
	using Solsarel.Cnc.Cam;
	using static Solsarel.Cnc.Cam.PostProcessor.PostConstants;
	
	public class AxisToken
	{
		public AxisMask Axis { get; private set; }
		private ModalValueState<string> token_ = new ModalValueState<string>();
		
		public string Token
		{
			get
			{
				return token_.Current;
			}
			
			set
			{
				token_.Current = value;
			}
		}
		
		public AxisToken(AxisMask axis, string token)
		{
			Axis = axis;
			// Goes through the property setter so the initial token is stored in the modal state.
			this.Token = token;
		}
		
		public void Synchronize()
		{
			token_.Synchronize();
		}
		
		public bool HasChanged
		{
			get
			{
				return token_.HasChanged;
			}
		}
	}
}
