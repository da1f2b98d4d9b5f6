namespace vsoftware_comman_api
{
    // The product the window belongs to; the window only names the type.
    public class Product
    {
    }
}
