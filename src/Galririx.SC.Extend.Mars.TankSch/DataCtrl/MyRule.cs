/*
 * Immutable pair of an order field name and its sorting value, as returned by the planning rules
 * query.
 */
namespace Galririx.SC.Extend.Mars.Model
{
    public class MyRule
    {
        private string name;
        private string sort;
        public MyRule(string name,string sort)
        {
            this.name = name;
            this.sort = sort;
        }

        public string Name { get { return name; } }
        public string Sort { get { return sort; } }
    }
}
