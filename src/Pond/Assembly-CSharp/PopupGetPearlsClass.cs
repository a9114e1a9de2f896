/// <summary>
/// Pearl purchase popup; all its behaviour comes from PopupGetCurrencyBaseClass.
/// </summary>
public class PopupGetPearlsClass : PopupGetCurrencyBaseClass {
}
