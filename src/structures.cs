/*
 * Reads a structure JSON file into one block per child node, and returns null if the file can't be
 * deserialized.
 */
using Welremex.JSON;

public static class Structures
{
    public struct StructureBlock
    {
        public ushort type;
        public Welremex.Vector3Int position;
    }

    public static StructureBlock[] ReadStructure(string filename)
    {
        JSONNode node;
        if(!JSON.Deserialize(filename, out node, true))
        {
            return null;
        }
        StructureBlock[] returns = new StructureBlock[node.ChildCount];
        for (int i = 0; i < node.ChildCount; i++)
        {
            // The position comes from converting the child node itself, and the type from looking
            // up its "t" string.
            returns[i] = new StructureBlock() { position = (Welremex.Vector3Int)node[i], type = ItemTypes.IndexLookup.GetIndex(node[i].GetAs<string>("t"))};
        }
        return returns;
    }
}
