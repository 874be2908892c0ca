/// <summary>
/// Marks this panel as the payment gateway screen, set once in Awake.
/// </summary>
public class PaymentGatewayHandler : BaseScreenHandler {

    void Awake()
    {
        screenType = TestMelveLor.SCREENS.PAYMENT_GATEWAY;
    }
}
