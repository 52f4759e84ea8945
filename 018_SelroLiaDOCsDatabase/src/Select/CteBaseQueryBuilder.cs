using System;
using System.Text;
using System.Threading;

using SelroLia.DOCs.Database.Interfaces;

namespace SelroLia.DOCs.Database.Select
{
    /// <summary>
    /// Базовый класс построителя ОТВ запросов
    /// </summary>
    public abstract class CteBaseQueryBuilder : ICloneable, IInitializedQueryItem, IQueryText, IUniqueNaming
    {
        /// <summary>
        /// Создание клона регистрационных данных
        /// </summary>
        /// <returns>Копия регистрационных данных</returns>
        public abstract object Clone();

        /// <summary>
        /// Внутреннее получение текста запроса
        /// </summary>
        /// <returns>Текст запроса</returns>
        public abstract string GetQueryText();

        /// <summary>
        /// Добавить в буфер текст для базы данных Microsoft SQL Server
        /// </summary>
        public abstract void GetSqlText(StringBuilder builder);

        /// <summary>
        /// Добавить в буфер текст для базы данных Oracle
        /// </summary>
        public abstract void GetOracleText(StringBuilder builder);

        /// <summary>
        /// Добавить в буфер текст для базы данных PostgreSql
        /// </summary>
        public abstract void GetPostgreSqlText(StringBuilder builder);

        /// <summary>
        /// Контекст запроса
        /// </summary>
        public QueryContext Context { get; set; } = new QueryContext();

        /// <summary>
        /// Создание идентификатора от верхнего запроса
        /// </summary>
        /// <returns>идентификатор запроса, уникальный для родительского запроса</returns>
        public virtual long GenerateUniqueId()
        {
            // Unique ids come from the outermost naming owner, so every nested builder draws from
            // one counter and aliases never collide within one top-level query.
            IUniqueNaming topOwner = NamingTopOwner;
            if (topOwner != this)
            {
                return topOwner.GenerateUniqueId();
            }
            // The counter starts at 1 and is incremented before use, so the first id handed out is
            // 2; Interlocked keeps ids distinct when several threads name parts of the same query.
            return Interlocked.Increment(ref _uniqueNumber);
        }

        /// <summary>
        /// Сброс идентификатора на исходное значение
        /// </summary>
        /// <param name="toValue"></param>
        public virtual void ResetUniqueId(long toValue = 1L)
        {
            // Only this instance's counter is reset; when this builder has a naming owner, ids
            // keep coming from the top owner and this reset has no effect on them.
            Interlocked.Exchange(ref _uniqueNumber, toValue);
        }

        /// <summary>
        /// Создать псевдоним
        /// </summary>
        /// <param name="startAlias">Стартовое значение псевдонима</param>
        /// <returns>Уникальный псевдоним для запроса</returns>
        public virtual string GenerateUniqueAlias(string startAlias = "")
        {
            // A blank or whitespace start alias falls back to the fixed prefix; for example
            // "recursive" with id 5 gives "recursive_5".
            return string.Format("{0}_{1}", !string.IsNullOrWhiteSpace(startAlias) ? startAlias.Trim() : "_AA_UNIQUE_", GenerateUniqueId());
        }

        /// <summary>
        /// Сгенерировать псевдоним по шаблона
        /// </summary>
        /// <param name="aliasTemplate">Шаблон псевдонима</param>
        /// <returns>Псевдоним</returns>
        public virtual string GetAliasByTemplate(string aliasTemplate)
        {
            // The template marker is replaced with a freshly generated alias; any other template
            // is reduced to its alias part instead.
            if (aliasTemplate.Contains("%%AutoAlias%%"))
            {
                aliasTemplate = aliasTemplate.Replace("%%AutoAlias%%", GenerateUniqueAlias());
            }
            else
            {
                aliasTemplate = aliasTemplate.ExtractAlias();
            }

            return aliasTemplate;
        }

        /// <inheritdoc />
        public virtual IUniqueNaming NamingOwner { get; set; }

        /// <inheritdoc />
        public virtual IUniqueNaming NamingTopOwner
        {
            get
            {
                // Walks up the NamingOwner chain to the last non-null owner; with no owner at all
                // the builder is its own top.
                var owner = NamingOwner;
                var top = owner;
                while (owner != null)
                {
                    top = owner;
                    owner = owner.NamingOwner;
                }

                return top ?? this;
            }
        }
        
        public override string ToString()
        {
            // The current context is restored in finally, so rendering text never leaves a
            // temporary context behind on the builder.
            var existContext = Context;
            try
            {
                if (Context != null)
                {
                    // Inside a batch the context keeps its accumulated state; outside one it is
                    // soft-cleared so a repeated ToString starts from clean state.
                    if (!Context.IsInBatch)
                    {
                        Context.SoftClear();
                    }
                }
                else
                {
                    // With no context, a fresh one is made for the owning query; the cast yields
                    // null when the owner is not a Query.
                    Context = new QueryContext(NamingOwner as Query);
                }

                return GetQueryText();
            }
            finally
            {
                Context = existContext;
            }
        }
        
        public virtual string GetSqlText()
        {
            var queryTextBuilder = new StringBuilder();

            GetSqlText(queryTextBuilder);
            // Initialization text (declarations) collected in the context is put before the query
            // body, because those declarations must come first in the batch.
            if (Context != null
                && Context.InitializeText.Length > 0)
            {
                var declareSql = Context.InitializeText.ToString();
                queryTextBuilder.Insert(0, declareSql);
            }

            return queryTextBuilder.ToString();
        }

        /// <summary>
        /// Unlike the SQL Server and PostgreSQL versions, no initialization text is put before the
        /// Oracle text.
        /// </summary>
        public virtual string GetOracleText()
        {
            var queryTextBuilder = new StringBuilder();

            GetOracleText(queryTextBuilder);

            return queryTextBuilder.ToString();
        }

        public virtual string GetPostgreSqlText()
        {
            var queryTextBuilder = new StringBuilder();

            GetPostgreSqlText(queryTextBuilder);
            if (Context != null
                && Context.InitializeText.Length > 0)
            {
                var declareSql = Context.InitializeText.ToString();
                queryTextBuilder.Insert(0, declareSql);
            }

            return queryTextBuilder.ToString();
        }

        public virtual void BuildInitializeText(DatabaseGateway database, QueryContext context) { }
        
        private long _uniqueNumber = 1L;
        
    }
}
