/*
 * Plain data holder with five string properties, including Age.
 */
namespace SymeVex.TreeModel
{
    public class TestUserInfo
    {
        public string Name { get; set; }
        public string Age { get; set; }
        public string Sex { get; set; }
        public string Pass { get; set; }
        public string Email{ get; set; }
    }
}
