/*
 * Prefix tree of strings. Add inserts a word one node per character, and GetWords walks the prefix
 * and then collects every stored word below it; the async forms run the same work through
 * Task.Run. With "car", "cart" and "cat" stored, GetWords("ca") gives all three, in the order the
 * nodes enumerate their children. An unknown prefix gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.Model.Technology.TextEditor
{
    public class Trie
    {
        private readonly TrieNode _root;
        
        public Trie()
        {
            _root = new TrieNode();
        }

        
        public Task AddAsync(string word, CancellationToken token)
        {
            // The token is passed only to Task.Run, and AddInternal never checks it, so
            // cancellation takes effect only before the task starts.
            return Task.Run(()=>AddInternal(word, token), token);
        }

        public void Add(string word)
        {
            AddInternal(word, CancellationToken.None);
        }

        public Task<List<string>> GetWordsAsync(string str, CancellationToken token)
        {
            return Task.Run(()=>GetWordsInternal(str, token), token);
        }

        public List<string> GetWords(string str)
        {
            return GetWordsInternal(str, CancellationToken.None);
        }
        
        internal void AddInternal(string word, CancellationToken token)
        {
            var node = _root;
            foreach (char c in word)
            {
                node = node.Add(c);
            }

            // Adding the empty string marks the root, which makes GetWords return "" for an empty
            // prefix.
            node.HasWord = true;
        }

        internal List<string> GetWordsInternal(string str, CancellationToken token)
        {
            var root = _root;
            var words = new List<string>();
            var stringBuilder = new StringBuilder();

            foreach (char c in str)
            {
                token.ThrowIfCancellationRequested();
                stringBuilder.Append(c);
                // TryGetChild leaves child null when no edge exists for c.
                root.TryGetChild(c, out TrieNode child);
                if (child == null)
                    return new List<string>();
                root = child;
            }

            var node = root;
            // The prefix itself counts when a word ends exactly there.
            if (node.HasWord)
            {
                words.Add(stringBuilder.ToString());
            }

            FindWordsRecursive(words, node, stringBuilder, token);

            return words;
        }

        private void FindWordsRecursive(List<string> words, TrieNode node, StringBuilder stringBuilder, CancellationToken cancellationToken)
        {
            foreach (var child in node.Children)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (child.HasWord)
                {
                    words.Add($"{stringBuilder}{child.Char}");
                }

                stringBuilder.Append(child.Char);
                FindWordsRecursive(words, child, stringBuilder, cancellationToken);
                // Removes the character appended above so that each sibling starts from the same
                // prefix.
                stringBuilder.Remove(stringBuilder.Length - 1, 1);
            }
        }
    }
}
