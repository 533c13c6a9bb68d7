using System.Collections.Generic;

namespace evnerel.fusion {
  /// <summary>
  /// Hands out blocks of native indexes (variables, rows or cones). Alloc(n) returns a block id
  /// whose n indexes are the lowest free ones: freed indexes first, then new ones past the end. A
  /// fresh allocator gives block 0 with index 0 first. Block ids are not reused.
  /// </summary>
  public class LinkedBlocks {
    private int[][] Blocks;   // indexes of each block, in the order handed out
    private int NBlock;       // block ids used
    private int Next;         // first index never handed out
    private int Cap;          // index capacity reported to Model; doubles as Next passes it
    private SortedSet<int> FreeIdx;

    public LinkedBlocks() {
      Blocks = new int[16][];
      NBlock = 0; Next = 0; Cap = 1024;
      FreeIdx = new SortedSet<int>();
    }

    public LinkedBlocks(LinkedBlocks other) {
      Blocks = new int[other.Blocks.Length][];
      for (int i = 0; i < other.NBlock; ++i) Blocks[i] = (int[])other.Blocks[i].Clone();
      NBlock = other.NBlock; Next = other.Next; Cap = other.Cap;
      FreeIdx = new SortedSet<int>(other.FreeIdx);
    }

    public int Alloc(int n) {
      int[] idx = new int[n];
      int k = 0;
      for (; k < n && FreeIdx.Count > 0; ++k) { idx[k] = FreeIdx.Min; FreeIdx.Remove(idx[k]); }
      for (; k < n; ++k) idx[k] = Next++;
      while (Cap < Next) Cap *= 2;
      if (NBlock == Blocks.Length) System.Array.Resize(ref Blocks, 2 * NBlock);
      Blocks[NBlock] = idx;
      return NBlock++;
    }

    /// Largest index in the block (-1 when it is empty); Model adds 1 to get the count it needs.
    public int Maxidx(int blockid) {
      int m = -1;
      foreach (int i in Blocks[blockid]) if (i > m) m = i;
      return m;
    }

    /// Size of the index space: at least every index handed out so far.
    public int Capacity() { return Cap; }
    public int Numblocks() { return NBlock; }
    public int Blocksize(int blockid) { return Blocks[blockid].Length; }

    public void Get(int blockid, int[] target, int offset) {
      System.Array.Copy(Blocks[blockid], 0, target, offset, Blocks[blockid].Length);
    }

    /// Returns the block's indexes for reuse; the block itself becomes empty.
    public void Free(int blockid) {
      foreach (int i in Blocks[blockid]) FreeIdx.Add(i);
      Blocks[blockid] = new int[0];
    }
  }
}
