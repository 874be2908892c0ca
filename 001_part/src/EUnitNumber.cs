/// <summary>
/// Unit numbers the code names. Unit 1's icon collection holds the "unknown" icon.
/// </summary>
public enum EUnitNumber
{
	BIPED = 1
}
