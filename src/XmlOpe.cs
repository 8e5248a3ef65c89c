/*
 * Loads a classified-kanji XML file into a TreeView and searches its kanji-list nodes.
 * readClassifiedKanjiXml rebuilds three lists: part-of-speech values from the attributes of h
 * tags, concept values from the attributes of g tags, and a KanjiGroup for each attribute-less
 * tag, linked to the most recent h and g entries. selectTree collects the fourth-level nodes whose
 * text contains each searched kanji into tnList and highlights the first; nextSelection then steps
 * through the rest, wrapping around. setTreeView must be called before anything else, and the
 * searches expect a loaded tree.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;

namespace KanjiConceptorC
{
    public class XmlOpe : MFormInf 
    {
        private TreeView treev;

        /// <summary>
        /// These lists are filled only by showTree, in document order; KanjiGroup.hinshiNum and
        /// gainenNum are positions in them.
        /// </summary>
        private List<String> hinList = new List<string>();
        private List<String> gaiList = new List<string>();
        //検索で見つかったツリーノードのリスト
        private List<TreeNode> tnList = new List<TreeNode>();

        //漢字の概念と品詞の組み合わせのリスト
        private List<KanjiGroup> kanGrpList = new List<KanjiGroup>();
        /// <summary>
        /// Index of the hit that nextSelection highlights next, which is one past the node
        /// currently highlighted.
        /// </summary>
        private int selectedTnIndex = 0;

        public XmlOpe()
        {
        }

        public int getSelectedTnIndex()
        {
            return this.selectedTnIndex;
        }

        public List<TreeNode> getTreeNodeList()
        {
            return this.tnList;
        }

        //selectTree()で見つかったノードを順に選択する
        public void nextSelection()
        {
            // An index past the end wraps to 0, so repeated calls cycle through the hits.
            if (tnList.Count <= 0) return;

            if (selectedTnIndex >= tnList.Count)
            {
                selectedTnIndex = 0;
            }
            TreeNode tnc = tnList[selectedTnIndex];
            // If the target is already selected, selection moves to its parent first, so the
            // assignment below changes the selection rather than repeating it.
            if (treev.SelectedNode.Equals(tnc))
            {
                treev.SelectedNode = tnc.Parent;
            }
            // The colours of every kanji node are reset before the new hit is painted, so only one
            // node stays highlighted.
            this.changeColorFourthChildren();
            treev.SelectedNode = tnc;

            tnc.BackColor = System.Drawing.Color.Blue;
            tnc.ForeColor = System.Drawing.Color.White;
            selectedTnIndex++;
        }


        public void changeColorFourthChildren()
        {
            //第一ツリータグ
            TreeNodeCollection tnc1 = treev.Nodes;
            // Walks exactly three levels below the first top node, so nodes at other depths keep
            // their colours; it needs a loaded tree.
            TreeNode tn1 = tnc1[0];
            TreeNodeCollection tnc2 = tn1.Nodes;
            for (int i = 0; i < tnc2.Count; i++)
            {
                TreeNode tn2 = tnc2[i];
                TreeNodeCollection tnc3 = tn2.Nodes;

                //hタグ・gタグ
                for (int j = 0; j < tnc3.Count; j++)
                {
                    TreeNode tn3 = tnc3[j];
                    TreeNodeCollection tnc4 = tn3.Nodes;

                    //漢字タグ
                    for (int k = 0; k < tnc4.Count; k++)
                    {
                        TreeNode tn4 = tnc4[k];
                        tn4.BackColor = treev.BackColor;
                        tn4.ForeColor = treev.ForeColor;
                    }
                }
            }
            treev.Refresh();
        }

        /// <summary>
        /// Searches each distinct kanji in k once and highlights the first hit.
        /// </summary>
        public void selectTree(String k,int num)
        {
            // Both lists are rebuilt from scratch. The mform kanji list gets one entry per
            // matching node, so a kanji found in two nodes is added twice.
            mform.getOneKanjiList().Clear();
            this.tnList.Clear();
            //最初になるべく文字列の選択を解除しておく
            treev.SelectedNode = null;

            //漢字の色を戻す
            changeColorFourthChildren();
            
            //重複文字列を削除した後、漢字のみをチェックして隣接するノードの漢字に同じ漢字が無いかどうか調べる。
            //もし、漢字があった場合、選択色を青く塗る。

            selectedTnIndex = 0;
            char[] ka = k.ToCharArray();

            //char配列を順番に比較
            for (int i = 0; i < ka.Length; i++){
                char c = ka[i];
                //漢字の範囲に含まれるとき、検索する
                if (c >= 0x4e00 && c <= 0x9fbb && k.IndexOf(c) == i)
                {
                    selectTree("" + c);
                }
            }
           
            // Hits are ordered by searched character, then by tree order; with no hits, nothing
            // stays selected.
            if (tnList.Count <= 0)
                return;
            //ツリーノードが先頭に来るように指定する。
            TreeNode tnn = tnList[selectedTnIndex];
            treev.SelectedNode = tnn;
            //漢字ツリーの背景色を変更する
            tnn.BackColor = System.Drawing.Color.Blue;
            tnn.ForeColor = System.Drawing.Color.White;

            selectedTnIndex++;

        }

        /// <summary>
        /// Appends and never clears, so a node holding two searched kanji is listed twice. Node
        /// colours are reset while the tree is walked.
        /// </summary>
        public void selectTree(String k)
        {
            //第一ツリータグ
            TreeNodeCollection tnc1 = treev.Nodes;
            TreeNode tn1 = tnc1[0];
            TreeNodeCollection tnc2 = tn1.Nodes;
            for(int i = 0; i < tnc2.Count;i++){
                TreeNode tn2 = tnc2[i];
                TreeNodeCollection tnc3 = tn2.Nodes;

                //hタグ・gタグ
                for(int j = 0;j < tnc3.Count;j++){
                    TreeNode tn3 = tnc3[j];
                    TreeNodeCollection tnc4 = tn3.Nodes;

                    //漢字タグ
                    for (int h = 0; h < tnc4.Count; h++)
                    {
                        TreeNode tn4 = tnc4[h];
                        tn4.BackColor = treev.BackColor;
                        tn4.ForeColor = treev.ForeColor;
                        //指定された漢字があるか検索
                        if (tn4.Text.IndexOf(k) != -1)
                        {
                            this.tnList.Add(tn4);
                            //検索漢字一覧リストに追加
                            mform.getOneKanjiList().Add(k);
                        }
                    }
                }
            }
        }

        public void readClassifiedKanjiXml(string xmlPath)
        {
            //一旦クリア
            treev.Nodes.Clear();

            //XMLファイルを更新する為、更新リストをクリアする。
            hinList.Clear();
            gaiList.Clear();
            kanGrpList.Clear();
            
            XmlDocument xdoc = new XmlDocument();
            // Leaving XmlResolver null stops the loader from fetching external DTDs or entities.
            xdoc.XmlResolver = null;
            xdoc.Load(xmlPath);
            // Selecting by the root element's own name from the document returns just that
            // element, so the loop runs once and tnode1 becomes the single top node.
            XmlNodeList items = xdoc.SelectNodes(xdoc.DocumentElement.Name);

            TreeNode tnode1 = null;
                
            foreach (XmlNode nd1 in items)
            {
                tnode1 = new TreeNode(nd1.Name);
                this.showTree(nd1.ChildNodes,0, tnode1);
            }
            treev.Nodes.Add(tnode1);
            treev.ExpandAll();
        }

        private void showTree(XmlNodeList nlist,int depth,TreeNode tnode)
        {
            foreach (XmlNode nd2 in nlist)
            {
                TreeNode tnode2 = null;

                // Only nodes with children become tree entries. Leaf text nodes pass a null tnode2
                // to the recursive call, which has nothing to iterate.
                if(nd2.HasChildNodes == true){
                    //属性のあるタグは、hタグなら品詞の、gタグなら概念のリストに属性の値を加える
                    if (nd2.Attributes.Count > 0)
                    {
                        StringBuilder atstr = new StringBuilder();
                        // Every attribute value of an h or g tag is added to its list, so a tag
                        // with two attributes adds two entries and advances the index by two.
                        for (int i = 0; i < nd2.Attributes.Count; i++)
                        {
                            string attName = nd2.Attributes.Item(i).Name;
                            string attValue = nd2.Attributes[attName].InnerText;

                            if (nd2.Name.StartsWith("h"))
                            {
                                this.hinList.Add(attValue);
                            }
                            else if (nd2.Name.StartsWith("g"))
                            {
                                this.gaiList.Add(attValue);
                            }
                            atstr.Append(attValue);
                        }
                        tnode2 = new TreeNode(nd2.Name + ":" + atstr.ToString());
                        tnode.Nodes.Add(tnode2);
                    }
                    //属性の無いタグは漢字のリストで、直前のhタグ・gタグの番号と共にKanjiGroupにする
                    else
                    {
                        // The group takes the last-added h and g positions; the first kanji list
                        // after one h and one g tag gets hinshiNum 0 and gainenNum 0.
                        int hnum = this.hinList.Count -1;
                        int gnum = this.gaiList.Count -1;
                        // A kanji list that comes before any h or g value prints an error and
                        // stops this nesting level; outer levels keep going.
                        if (hnum < 0)
                        {
                            MFormInf.tprintln(nd2.InnerText + ": hタグ読込エラー!");
                            return;
                        }
                        if (gnum < 0)
                        { 
                            MFormInf.tprintln(nd2.InnerText + ": gタグ読込エラー!");
                            return;
                        }
                        KanjiGroup kg = new KanjiGroup();
                        kg.kanjicsv = nd2.InnerText;
                        kg.hinshiNum = hnum;
                        kg.gainenNum = gnum;
                        // id equals the group's position in kanGrpList, which is the index used in
                        // every gaiAry.
                        kg.id = this.kanGrpList.Count;
                        this.kanGrpList.Add(kg);

                        tnode2 = new TreeNode(nd2.Name + ":" + nd2.InnerText);
                        tnode.Nodes.Add(tnode2);
                    }

                }
                
                //子ノードがあれば再帰呼出して、ツリーに追加する
                this.showTree(nd2.ChildNodes,++depth,tnode2);
                depth--;
            }
        }

        public void setTreeView(TreeView trv)
        {
            treev = trv;
        }

        /// <summary>
        /// These getters return the live lists, which the next readClassifiedKanjiXml clears and
        /// refills.
        /// </summary>
        public List<String> getHinshiList()
        {
            return hinList;
        }

        public List<String> getGainenList()
        {
            return gaiList;
        }

        public List<KanjiGroup> getKanjiGroupList()
        {
            return kanGrpList;
        }
    }
}
