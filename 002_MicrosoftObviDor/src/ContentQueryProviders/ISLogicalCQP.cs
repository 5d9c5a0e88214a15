/*
 * Joins two CAML clauses into one. The part consumes a left and a right clause connection and
 * provides its own clause connection. The join uses an And or Or element, chosen by a shared,
 * personalizable property. GetCAMLClause hands out the part itself, so each read of CAMLClause
 * pulls the operands' clauses at that moment. An operand that is unconnected or yields the
 * INVALID_CAML marker is dropped. If no operand remains, the marker itself is returned.
 */
namespace Microsoft.ObviDor.ContentQueryProviders
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebPartPages;
    using Microsoft.SharePoint.Publishing.WebControls;
    using Microsoft.SharePoint.Publishing;

    public class ISLogicalCQP : ISContentQueryProvider
    {
        public enum LogicalOperator
        {
            AND,
            OR
        }

        protected IContentQueryClauseConnection left;
        protected IContentQueryClauseConnection right;
        /// <summary>
        /// Defaults to AND, the first enum member, until the Operation property is set.
        /// </summary>
        protected LogicalOperator logicalOp;

        [ConnectionConsumer("Left Clause", "Left operand of the logical join")]
        public void GetLeftClause(IContentQueryClauseConnection leftClause)
        {
            // Only the reference is stored; the operand's clause is not read until CAMLClause is
            // evaluated.
            this.left = leftClause;
        }

        [ConnectionConsumer("Right Clause", "Right operand of the logical join")]
        public void GetRightClause(IContentQueryClauseConnection rightClause)
        {
            this.right = rightClause;
        }

        [ConnectionProvider("CAML Clause", "Compound CAML after the logical join")]
        public virtual IContentQueryClauseConnection GetCAMLClause()
        {
            // The part itself serves as the provided connection, so a consumer always sees the
            // current join result rather than a snapshot.
            return this;
        }

        [WebBrowsable(true),
        WebDisplayName("Logical Operator"),
        Personalizable(PersonalizationScope.Shared, true),
        SPWebCategoryName("Content Query Provider"),
        WebDescription("AND/OR logical operator that conbines left and right CAML clauses.")]
        public LogicalOperator Operation 
        {
            set { this.logicalOp = value; }
            get { return this.logicalOp; }
        }

        public override string CAMLClause
        {
            get
            {
                // Starts as the marker, so every path that finds no valid operand returns it
                // unchanged.
                string clause = INVALID_CAML;

                if (this.left != null && this.right != null)
                {
                    // An operand counts as valid when its clause differs from the INVALID_CAML
                    // marker; each clause is read again below when building the result.
                    bool isLeftValid = !this.left.CAMLClause.Equals(INVALID_CAML);
                    bool isRightValid = !this.right.CAMLClause.Equals(INVALID_CAML);

                    // if both valid then clause is compound ISLogical(left,right)
                    if (isLeftValid && isRightValid)
                    {
                        // Each declared operator value sets this in one of the two branches below.
                        string op = string.Empty;

                        if(this.logicalOp == LogicalOperator.AND)
                        {
                            op = "And";
                        }

                        if(this.logicalOp == LogicalOperator.OR)
                        {
                            op = "Or";
                        }

                        // For example, with Operation AND, a left clause of <Eq>A</Eq> and a right
                        // clause of <Eq>B</Eq>, the result is <And><Eq>A</Eq><Eq>B</Eq></And>.
                        clause = string.Format("<{0}>{1}{2}</{0}>", op, this.left.CAMLClause, this.right.CAMLClause);
                    }
                    // if only left side clause valid, return just left side.
                    else if (isLeftValid)
                    {
                        clause = this.left.CAMLClause;
                    }
                    // if only right side clause valid, return just right side.
                    else if (isRightValid)
                    {
                        clause = this.right.CAMLClause;
                    }
                    // if both invalid, return invalid caml string
                    
                } // if only left is connected
                else if (this.left != null)
                {
                    // With one side connected, the part passes that clause through unchanged, or
                    // returns the marker if it is invalid.
                    bool isLeftValid = !this.left.CAMLClause.Equals(INVALID_CAML);

                    if(isLeftValid)
                    {
                        clause = this.left.CAMLClause;
                    }
                } // if only right is connected
                else if (this.right != null)
                {
                    bool isRightValid = !this.right.CAMLClause.Equals(INVALID_CAML);

                    if (isRightValid)
                    {
                        clause = this.right.CAMLClause;
                    }
                }

                return clause;
            }
        }
    }
}
