/*
 * Base for the test panels; each subclass sets which TestMelveLor screen it represents.
 */
using UnityEngine;

public class BaseScreenHandler : MonoBehaviour {
    
    public TestMelveLor.SCREENS screenType;
}
