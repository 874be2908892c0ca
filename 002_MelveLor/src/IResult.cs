/*
 * A result contract: success flag, message text and Error code, all settable.
 */
namespace MelveLor
{
	public interface IResult {
		bool Succeeded {get; set;}
		
		string Message {get; set;}
		
		Error ErrorCode {get; set;}
	}
}
