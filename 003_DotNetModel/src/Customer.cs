/*
 * Holds one customer's id, name and address in private fields behind snake_case properties that
 * pass values through unchanged, with no checks.
 */
namespace DotNet.Model
{
    /// <summary>
    /// 这是一个Model类，Model类是和数据表对应的类
    /// </summary>
    public class Customer
    {

        int cusId;
        public int cus_id
        {
            get { return cusId; }
            set { cusId = value; }
        }
        /// <summary>
        /// Until set, cus_name and cus_address return null and cus_id returns 0.
        /// </summary>
        string cusName;
        public string cus_name
        {
            get { return cusName; }
            set { cusName = value; }
        }
        string cusAddress;
        public string cus_address
        {
            get { return cusAddress; }
            set { cusAddress = value; }
        }

    }
}
