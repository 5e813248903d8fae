/*
 * Plain product record with a code and a description.
 */
namespace expo
{
    public class Product
    {
        public Product()
        {
        }
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
