/*
 * Trie node mapping each next character to a child. Add returns the existing child for a character
 * or creates one with Char set, and HasWord marks that an added word ends at this node. The root
 * keeps the default Char '\0'.
 */
using System.Collections.Generic;

namespace SelroLia.Model.Technology.TextEditor
{
    internal class TrieNode
    {
        private readonly Dictionary<char, TrieNode> _dictionary;
        
        public char Char { get; set; }

        public bool HasWord { get; set; }

        public ICollection<TrieNode> Children => _dictionary.Values;

        public TrieNode()
        {
            _dictionary = new Dictionary<char, TrieNode>();
        }

        public TrieNode Add(char c)
        {
            _dictionary.TryGetValue(c, out TrieNode trieNode);
            if (trieNode == null)
            {
                _dictionary[c] = new TrieNode { Char = c };
                return _dictionary[c];
            }
            
            return trieNode;
        }

        public bool TryGetChild(char c, out TrieNode child)
        {
            return _dictionary.TryGetValue(c, out child);
        }
    }
}
