/*
 * Decorates an existing message encoding element. It pairs the IDOCsBinding with the inner
 * element's encoder factory and forwards message version and property queries to the inner
 * element. During channel building it adds itself to the binding parameters before passing the
 * build on to the next element in the stack.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace SelroLia.DOCs.WCFExtensions
{
	public class DOCsMessageEncodingBindingElement : MessageEncodingBindingElement
	{
		readonly Bindings.IDOCsBinding _binding;
		readonly MessageEncodingBindingElement _bindingElement;

		public DOCsMessageEncodingBindingElement(Bindings.IDOCsBinding binding, MessageEncodingBindingElement bindingElement)
		{
			this._binding = binding;
			this._bindingElement = bindingElement;
		}

		public override MessageEncoderFactory CreateMessageEncoderFactory()
		{
			return new DOCsMessageEncoderFactory(_binding, _bindingElement.CreateMessageEncoderFactory());
		}

		public override MessageVersion MessageVersion
		{
			get
			{
				return _bindingElement.MessageVersion;
			}
			set
			{
				_bindingElement.MessageVersion = value;
			}
		}

		public override BindingElement Clone()
		{
			// Clones the inner element as well, so the copy does not share MessageVersion changes
			// with the original.
			return new DOCsMessageEncodingBindingElement(_binding, (MessageEncodingBindingElement)_bindingElement.Clone());
		}

		public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
		{
			// WCF transports take the encoder from the MessageEncodingBindingElement found in
			// BindingParameters, so this element must be added before the inner build runs.
			context.BindingParameters.Add(this);
			return context.BuildInnerChannelFactory<TChannel>();
		}

		public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
		{
			context.BindingParameters.Add(this);
			return context.BuildInnerChannelListener<TChannel>();
		}

		public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
		{
			context.BindingParameters.Add(this);
			return context.CanBuildInnerChannelFactory<TChannel>();
		}

		public override bool CanBuildChannelListener<TChannel>(BindingContext context)
		{
			context.BindingParameters.Add(this);
			return context.CanBuildInnerChannelListener<TChannel>();
		}

		public override T GetProperty<T>(BindingContext context)
		{
			return _bindingElement.GetProperty<T>(context);
		}
	}
}
